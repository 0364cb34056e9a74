/*
 * Runs the add-in's main view model and equipment symbols page against the Revit Application and
 * UIApplication, with one shared LogDouble so each test can read what was logged. xUnit makes a
 * new class instance per test, so no field carries state from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EquipmentSelection.Symerel.Services.Revit;
using EquipmentSelection.Symerel.ViewModels;
using EquipmentSelectionCore.Services;
using EquipmentSelectionCore.Services.Filter;
using Microsoft.Extensions.DependencyInjection;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Services;
using RevitPluginCore.Services.Http;
using RevitPluginCore.Services.Revit;
using RevitPluginCore.Services.WPF;
using RevitPluginCore.Services.WPF.Interfaces;
using Serilog.Events;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The add-in's view models over the real services (the WPF views and the image cache, which
    /// name WPF types, cannot run here). Settings come from the add-in's appsettings.symerel.json.
    /// </summary>
    public class AddinTests
    {
        /// <summary> Reaches the page's load-complete step, which the external event's callback calls. </summary>
        private sealed class SymbolsPage : EquipmentSymbolsPageViewModel
        {
            /// <summary>
            /// Each page gets its own LoadingService and RevitHandlerContext, so only the data
            /// service, infrastructure and config vary between callers.
            /// </summary>
            public SymbolsPage(IEquipmentDataService data, IInfrastructureServices infrastructure, IAddonConfig config)
                : base(data, infrastructure, new LoadingService(), new RevitHandlerContext(), config) { }

            /// <summary>
            /// Public wrapper for the protected OnLoadComplete, so a test can feed load results
            /// without raising any external event.
            /// </summary>
            public void LoadComplete(ResultsOfLoading results) => OnLoadComplete(results);
        }

        private readonly LogDouble _log = new();
        /// <summary>
        /// The path is under the test output folder, so the JSON file has to be copied there by the
        /// build.
        /// </summary>
        private readonly IAddonConfig _config = AddonConfig.LoadFromFile(
            Path.Combine(AppContext.BaseDirectory, "appsettings.symerel.json"), "1.0.0.0");
        private readonly NavigationService _navigation;
        private readonly HttpProvider _http;

        public AddinTests()
        {
            // Every view lookup gives null, and the provider holds only ILogService bound to the
            // same LogDouble, so anything logged through navigation lands where the tests read.
            _navigation = new NavigationService(_ => null,
                new ServiceCollection().AddSingleton<ILogService>(_log).BuildServiceProvider());
            _http = new HttpProvider(_navigation, _log, _config);
        }

        private SymbolsPage NewSymbolsPage() => new SymbolsPage(
            new EquipmentDataService(new GeneralParameterValueBuilderService(), new FilterService(),
                new CompatibleElementService(), new ResolvedEquipmentParameterService()),
            new InfrastructureServices(_http, null, _log, new ProjectWatcher()),
            _config);

        [Fact]
        public void MainViewModel_ShowsActiveProjectFromWatcherState()
        {
            var application = new Application();
            var uiApplication = new UIApplication(application);
            var watcher = new ProjectWatcher();
            // The view model exists before the watcher is bound, so the test expects its caption
            // to follow state changes made after construction.
            var main = new MainViewModel(new LoadingService(), _navigation, _log, watcher, _http);

            // As the command does: reset, then bind to the running application.
            watcher.Reset(uiApplication);
            watcher.InitializeWithUiApp(uiApplication);
            Assert.Equal("Активный проект не определён...", main.ActiveDocumentName);

            var project = application.NewProjectDocument(@"C:\Проекты\Корпус А.rvt");
            // Activating the project is expected to switch the caption to the project's full path.
            uiApplication.ActivateDocument(project);
            Assert.Equal(@"Активный проект: C:\Проекты\Корпус А.rvt", main.ActiveDocumentName);

            // Closing the only project without saving is expected to bring the placeholder caption
            // back.
            project.Close(false);
            Assert.Equal("Активный проект не определён...", main.ActiveDocumentName);
        }

        [Fact]
        public void Carousel_WrapsAroundAndShowsArrowsOnlyWhenListIsLonger()
        {
            var page = NewSymbolsPage();
            var raised = new List<string>();
            page.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            page.Equipment = new EquipmentDto { Id = 1 };   // the first model is already shown, so nothing loads
            // Five models with ids 1 to 5; only the EquipmentList notification is checked before
            // the list of raised names is cleared.
            page.ReceiveData(Enumerable.Range(1, 5).Select(i => new EquipmentDto { Id = i }).ToList());
            Assert.Contains(nameof(page.EquipmentList), raised);
            raised.Clear();

            // Scrolling left from 0 wraps to 2 and right from 2 wraps to 0, so with five models
            // the start index is expected to run over 0..2.
            Assert.True(page.ShowNavigation);
            page.ScrollLeftCommand.Execute(null);
            Assert.Equal(2, page.CurrentIndex);
            page.ScrollRightCommand.Execute(null);
            Assert.Equal(0, page.CurrentIndex);
            page.ScrollRightCommand.Execute(null);
            Assert.Equal(1, page.CurrentIndex);

            page.CurrentIndex = 0;
            // With five visible slots for five models the arrows hide, and both scroll commands
            // are expected to leave the index at 0.
            page.VisibleCount = 5;
            Assert.Contains(nameof(page.ShowNavigation), raised);
            Assert.False(page.ShowNavigation);
            page.ScrollRightCommand.Execute(null);
            page.ScrollLeftCommand.Execute(null);
            Assert.Equal(0, page.CurrentIndex);
        }

        [Fact]
        public void LoadComplete_SummarisesEachFamilyBySeverityErrorsFirstAndMissingFamily()
        {
            var page = NewSymbolsPage();
            page.Equipment = new EquipmentDto { Id = 7 };
            // The mark set here appears in every line of the expected summary.
            page.CompleteSymbolBuild = new CompleteSymbolBuild { Mark = "ВЦ-14-46-2,5" };

            // Keys go in as 3, -1, 4, yet the expected text lists 3, then 4, then the key -1 entry
            // (null message map) as the not-found line; family 3's empty error list adds no errors
            // heading, and family 4 lists errors before warnings.
            page.LoadComplete(new ResultsOfLoading
            {
                Results = new Dictionary<int, FamilyLoadResult>
                {
                    [3] = new FamilyLoadResult(true, new Dictionary<FailureSeverity, List<string>>
                    {
                        [FailureSeverity.Warning] = new List<string> { "Параметр округлён" },
                        [FailureSeverity.Error] = new List<string>(),
                    }),
                    [-1] = new FamilyLoadResult(false, null),
                    [4] = new FamilyLoadResult(false, new Dictionary<FailureSeverity, List<string>>
                    {
                        [FailureSeverity.Warning] = new List<string> { "Вид не создан" },
                        [FailureSeverity.Error] = new List<string> { "Семейство повреждено" },
                    }),
                }
            });

            // Exactly one ShowDialog entry is expected, so all families share one dialog; line
            // endings are normalised so the comparison holds whichever newline the platform uses.
            var summary = _log.Entries.Single(e => e.Strategy == ErrorHandlingStrategy.ShowDialog).Message;
            Assert.Equal(
                "Типоразмер ВЦ-14-46-2,5 загружен в проект.\nПредупреждения:\n - Параметр округлён\n" +
                "Типоразмер ВЦ-14-46-2,5 не загружен в проект.\nОшибки:\n - Семейство повреждено\nПредупреждения:\n - Вид не создан\n" +
                "Для типоразмера ВЦ-14-46-2,5 семейство не найдено.",
                summary.Replace("\r\n", "\n"));
        }
    }
}
