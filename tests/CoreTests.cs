/*
 * Drives core services and view models without Revit's UI: log dialogs are caught from the
 * console, the FOP mapper writes and rereads its mapping in the config's client folder, the
 * project watcher follows documents of a Revit Application, and the family picker and error page
 * are fed data directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Enums;
using RevitPluginCore.Services.Revit;
using RevitPluginCore.Services.WPF;
using RevitPluginCore.Services.WPF.Interfaces;
using RevitPluginCore.ViewModels;
using Serilog.Events;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Swaps Console.Out for a StringWriter and returns what was written; the finally restores
        /// the previous writer even when the action throws, so later output is not swallowed.
        /// </summary>
        private static string CaptureConsole(Action action)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(original); }
            return writer.ToString();
        }

        [Fact]
        public void LogService_ShowsTaskDialogWithLevelTitle_LogOnlyShowsNone()
        {
            var log = new LogService(new WindowFocusService());

            // After the dialog the add-in window is reactivated through WPF's Dispatcher, which this
            // runtime lacks: reaching that step shows as a TypeLoadException once the dialog is printed.
            Exception reactivation = null;
            // Record.Exception keeps the throw inside the capture, so the text printed before it
            // is still returned and checked.
            var shown = CaptureConsole(() => reactivation = Record.Exception(
                () => log.Write(null, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Warning, "Проверка")));
            // A LogOnly entry is expected to print nothing, even at Error level, so no dialog is
            // shown for it.
            var silent = CaptureConsole(() => log.Write(null, ErrorHandlingStrategy.LogOnly, LogEventLevel.Error, "Тихо"));

            Assert.IsType<TypeLoadException>(reactivation);
            Assert.Contains("Предупреждение", shown);
            Assert.Contains("Проверка", shown);
            Assert.Equal(string.Empty, silent);
        }

        [Fact]
        public void FopMapper_MappingAppliedInSettingsPage_IsSavedAndReadBack()
        {
            var config = new ConfigDouble();
            Directory.CreateDirectory(config.ClientBaseFolder);
            var guidA = Guid.NewGuid();
            var guidB = Guid.NewGuid();
            var fopPath = Path.Combine(config.ClientBaseFolder, "user-fop.txt");
            // A Revit shared parameter file: tab-separated, with the * lines naming the columns,
            // group 1 declared once and two parameters in it, each with a fresh GUID.
            File.WriteAllLines(fopPath, new[]
            {
                "# This is a Revit shared parameter file.",
                "*GROUP\tID\tNAME",
                "GROUP\t1\tОбщие",
                "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE",
                $"PARAM\t{guidA}\tДлина_П\tLENGTH\t\t1\t1\t\t1",
                $"PARAM\t{guidB}\tМасса_П\tMASS\t\t1\t1\t\t1",
            });
            // One mapping for the source parameter Масса whose FOP GUID matches neither parameter
            // in the file; its target is chosen below.
            File.WriteAllText(Path.Combine(config.ClientBaseFolder, "ParametersMapping.json"),
                "[{\"SourceParameterName\":\"Масса\",\"SourceParameterClassificator\":\"ОБЩ\",\"SourceParameterFopGuid\":\"" + Guid.NewGuid() + "\"}]");
            var log = new LogDouble();

            // The mappings file is present, so no download happens: IHttpProvider names a WPF type and
            // HttpProvider builds a pack URI when made, so none is handed over.
            var service = new FopMapperService(config, null!, log);
            service.LoadMappings(fopPath);
            var viewModel = new MapperSettingsViewModel(service, log);

            // Three entries are expected for a file with two parameters.
            Assert.Equal(3, viewModel.RevitParamsDictForCombo.Count);
            viewModel.SelectedMapping = viewModel.Mappings.Single();
            viewModel.SelectedTargetGuid = guidB;
            // Apply runs before Save; the test then expects the mapping to carry the name of the
            // guidB parameter and a saved-settings log entry.
            viewModel.ApplyMappingCommand.Execute(null);
            viewModel.SaveCommand.Execute(null);

            Assert.Equal("Масса_П", viewModel.Mappings.Single().TargetFopParameterName);
            Assert.Contains(log.Entries, e => e.Message == "Настройки сохранены.");
            // A second service over the same folder shows the mapping reached disk: it keeps the
            // classificator from the JSON, and Длина, found only in the parameter file, has no
            // mapping.
            var reread = new FopMapperService(config, null!, log);
            reread.LoadMappings(fopPath);
            Assert.Equal(guidB, reread.GetMap("Масса").TargetFopParameterGuid);
            Assert.Equal("ОБЩ", reread.GetMap("Масса").SourceParameterClassificator);
            Assert.Null(reread.GetMap("Длина"));
        }

        [Fact]
        public void ProjectWatcher_FollowsOpenCloseAndActivation_IgnoringFamilies()
        {
            var app = new Autodesk.Revit.ApplicationServices.Application();
            var uiApp = new Autodesk.Revit.UI.UIApplication(app);
            var first = app.NewProjectDocument("/projects/first.rvt");
            var watcher = new ProjectWatcher();
            watcher.Reset(uiApp);
            // The first project is already open when the watcher is bound, so SingleDocument is
            // expected at once; StateChanged is subscribed only afterwards, so this state is not
            // recorded.
            watcher.InitializeWithUiApp(uiApp);
            var states = new List<ProjectState>();
            watcher.StateChanged += states.Add;
            Assert.Equal(ProjectState.SingleDocument, watcher.State);

            var second = app.NewProjectDocument("/projects/second.rvt");
            uiApp.ActivateDocument(second);
            var family = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rfa");
            File.WriteAllText(family, "{\"types\":[{\"name\":\"Тип 1\",\"values\":{}}]}");
            // A family document opened and activated is expected not to replace the second project
            // as the active or selected one.
            uiApp.ActivateDocument(app.OpenDocumentFile(family));
            Assert.Same(second, watcher.GetActiveOrSelectedDocument());
            second.Close(false);
            // Closing that project is expected to fall back to the other open project.
            Assert.Same(first, watcher.GetActiveOrSelectedDocument());
            first.Close(false);

            // Two MultipleDocuments come before the closings, then ActiveDocumentClosed for the
            // second project and NoDocuments once the last project closes.
            Assert.Equal(new[] { ProjectState.MultipleDocuments, ProjectState.MultipleDocuments,
                ProjectState.ActiveDocumentClosed, ProjectState.NoDocuments }, states);
            // The family is still open, yet the list is expected empty, so families are not
            // counted among open documents.
            Assert.Empty(watcher.OpenDocuments);
        }

        [Fact]
        public void FamilyPicker_PreselectsFirstFamily_ConfirmReturnsIt()
        {
            // FileIds are out of order, so preselecting families[0] shows that the first in the
            // list is chosen, not the lowest id.
            var families = new List<FamilyDto> { new FamilyDto { FileId = 7, FileName = "A" }, new FamilyDto { FileId = 3, FileName = "B" } };
            var symbols = new List<CompleteSymbolBuild> { new CompleteSymbolBuild { Mark = "M-1" } };

            var viewModel = new FamilyPickerWindowViewModel(families, symbols, new ConfigDouble());
            viewModel.ConfirmCommand.Execute(null);

            Assert.Same(families[0], viewModel.SelectedFamily);
            Assert.True(viewModel.WasConfirmed);
            Assert.True(viewModel.DialogResult);
            Assert.Equal("• M-1", viewModel.SymbolNames.Single());
        }

        [Fact]
        public void ErrorPage_ReceivesErrorModel_AndSwitchesLoadingOff()
        {
            var provider = new ServiceCollection().AddSingleton<ILogService>(new LogDouble()).BuildServiceProvider();
            var navigation = new NavigationService(_ => new object(), provider);
            var loading = new LoadingService { IsLoading = true };
            var error = new ErrorModel { StatusCode = "500", Message = "Сбой" };

            var viewModel = new ErrorPageViewModel(navigation, loading);
            viewModel.ReceiveData(error);
            // A payload that is not an ErrorModel is expected to leave Error as the first model.
            viewModel.ReceiveData("не ошибка");

            Assert.False(loading.IsLoading);
            Assert.Same(error, viewModel.Error);
        }
    }
}
