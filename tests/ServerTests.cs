/*
 * Tests the add-in's HttpProvider, version checks, parameter mapping and family loading against an
 * in-process catalogue server built from catalogue.json. xUnit builds one CatalogueServerFixture
 * for the whole class and shares its URL. Each test gets a new ServerTests instance, with a fresh
 * LogDouble, a ConfigDouble whose client folder is unique, and an HttpProvider wired to both;
 * Dispose then deletes that folder. The loading tests go through LoadThroughExternalEvent, which
 * writes a user FOP, downloads the add-in FOP, sets up the mapper and raises one external event
 * per mark into a Revit Application and project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CatalogueServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Infrastructure.Managers;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Enums;
using RevitPluginCore.Models.Requests;
using RevitPluginCore.Services.Http;
using RevitPluginCore.Services.Revit;
using RevitPluginCore.Services.WPF;
using RevitPluginCore.Services.WPF.Interfaces;
using Serilog.Events;
using Xunit;

namespace Tests
{
    /// <summary>The catalogue server stand-in, in-process on a free loopback port.</summary>
    public sealed class CatalogueServerFixture : IAsyncLifetime
    {
        /// <summary>
        /// Stays null until xUnit calls InitializeAsync, so Url can only be read once the server
        /// has started.
        /// </summary>
        public WebApplication App { get; private set; }
        /// <summary>
        /// Reads the address the running server reports, which carries the real port chosen in
        /// place of ":0"; First takes the single configured address.
        /// </summary>
        public string Url => App.Urls.First();

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS pick a free port, so parallel runs do not clash; the catalogue
            // file is read from the test output folder.
            App = CatalogueServerApp.Build("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "catalogue.json"));
            await App.StartAsync();
        }

        /// <summary>
        /// Runs once, after every test in the class has finished.
        /// </summary>
        public async Task DisposeAsync() => await App.StopAsync();
    }

    public class ServerTests : IClassFixture<CatalogueServerFixture>, IDisposable
    {
        /// <summary>
        /// A new instance per test, so Entries holds only what the current test logged.
        /// </summary>
        private readonly LogDouble _log = new();
        private readonly ConfigDouble _config;
        private readonly HttpProvider _http;

        public ServerTests(CatalogueServerFixture server)
        {
            // ServerAddress points at the running server, and ClientBaseFolder is a new temp path
            // for this instance.
            _config = new ConfigDouble(server.Url);
            // The container holds only the log service, which is all NavigationService is given to
            // resolve from.
            var services = new ServiceCollection().AddSingleton<ILogService>(_log).BuildServiceProvider();
            // The add-in's own navigation service, as the container builds it.
            _http = new HttpProvider(new NavigationService(_ => null, services), _log, _config);
        }

        public void Dispose()
        {
            // Tests that write no files leave no folder behind, hence the check; the delete is
            // recursive because the folder holds downloads.
            if (Directory.Exists(_config.ClientBaseFolder))
                Directory.Delete(_config.ClientBaseFolder, true);
        }

        [Fact]
        public async Task Catalogue_ListArrivesAndDeserializes()
        {
            var equipments = await _http.GetEquipmentsAsync();
            var fan = equipments.Single(e => e.Id == 100);
            // Comparing tuples reports all six fields in one failure; 4 is the size of the whole
            // list, not just the fan's category.
            Assert.Equal((4, "Вентиляторы", 1, "Вентилятор радиальный", "ВР", 1),
                (equipments.Count, fan.CategoryName, fan.CategoryPriority, fan.ComponentName, fan.ComponentTypeName, fan.ImageId));
            // The filtered call must return exactly ids 100 and 101, in that order.
            Assert.Equal(new[] { 100, 101 }, (await _http.GetEquipmentsByComponentCategoryAsync(10, 1)).Select(e => e.Id));
        }

        [Fact]
        public async Task FailedRequest_LogsTheErrorAndReturnsNull()
        {
            // The catalogue has no id 999, so the server answers 404.
            var equipment = await _http.GetEquipmentByIdAsync(999);

            // HttpClientBase then navigates to ErrorPageViewModel; NavigateTo names WPF types, so here
            // it fails to load PresentationFramework and HttpProvider logs that.
            Assert.Null(equipment);
            // The logged message must carry both the request path and the status code.
            Assert.Contains(_log.Entries, e => e.Message.Contains("/equipments/999") && e.Message.Contains("404"));
            Assert.Contains(_log.Entries, e => e.Ex is FileNotFoundException && e.Ex.Message.Contains("PresentationFramework"));
        }

        [Fact]
        public async Task ProductData_ForOneModel()
        {
            var symbols = await _http.GetSymbolsByEquipmentIdAsync(100);
            var data = await _http.GetEquipmentConfigurationByIdAsync(100);
            var rules = await _http.GetEquipmentEngineOrDriveParametersRulesByIdAsync(100);
            var families = await _http.GetFamiliesByEquipmentIdAsync(100);
            var relations = await _http.GetParametersByRelations();

            // Symbols come back ordered by engine id, so symbols[2] is engine 3, whose single rule
            // has a single range with a minimum of 315.
            Assert.Equal(new[] { 1, 2, 3 }, symbols.Select(s => s.EngineOrDrive.Id));
            Assert.Equal(315, symbols[2].EngineOrDrive.EngineOrDriveRules.Single().EngineOrDriveRuleDiapasons.Single().MinRequiredValue);
            // The third value checks that the first dependent parameter hangs on main parameter 2.
            Assert.Equal((4, 3, 2), (data.EquipmentMarkItems.Count, data.ConformingEquipmentParameterOptions.Count,
                data.DependentEquipmentParameters[0].MainParameterId));
            Assert.Equal(Guid.Parse("5f0c1a01-3b7e-4c1d-9a2e-000000000001"), data.EquipmentParameterOptions[0].FOPGuid);
            Assert.Equal("Есть", rules[0].ResultEquipmentOption.OptionName);
            Assert.Equal(new[] { 501, 502 }, families.Select(f => f.FileId));
            // The parameter named "Марка" must come back marked ParamRelation.ForMark.
            Assert.Equal(ParamRelation.ForMark, relations.Single(p => p.ParameterName == "Марка").Relation);
        }

        [Fact]
        public async Task MarkParsing_ValidMarkGivesSymbolEngineAndParameters()
        {
            var result = await _http.MarkParsing(new MarkParsingRequest { EquipmentId = 100, Mark = "ВР 80-75-315-Н-2.2кВт/3000" });

            Assert.True(result.IsValid);
            Assert.Equal((1002, 2), (result.SelectedSymbol.Id, result.SelectedEngine.Id));
            var values = result.EquipmentParameters.ToDictionary(p => p.ParameterName, p => p.OptionName);
            // A conformity, the symbol's own option, an equipment/engine rule.
            Assert.Equal(("315", "60", "Есть"), (values["Диаметр присоединения"], values["Масса"], values["Виброизоляторы"]));
            // The engine side of the answer is checked only by count.
            Assert.Equal(3, result.EngineParameters.Count);
        }

        [Fact]
        public async Task MarkParsing_InvalidMarksGiveErrorAndIssues()
        {
            // The indexing below assumes the results come back in request order.
            var results = await _http.MarkArrayParsing(new List<MarkParsingRequest>
            {
                new() { EquipmentId = 100, Mark = "ВР 80-75-999-Н-2.2кВт/3000" },
                new() { EquipmentId = 100, Mark = "ВР 80-75-400-В-1.5кВт/1500" },
            });

            Assert.All(results, r => Assert.False(r.IsValid));
            // The first mark fails only through its issues, which name the value 999; the second
            // fails through both Error and Issues.
            Assert.Contains("999", results[0].Issues);
            Assert.Contains("Двигатель", results[1].Error);
            Assert.Contains("Исполнение = Н", results[1].Issues);
        }

        [Fact]
        public async Task VersionChecks_DownloadFopAndPlugin_MappingsFetchedWhenAbsent()
        {
            // The client folder starts out empty, so this first check has to download Фоп.txt and
            // still return true.
            Assert.True(await FileVersionsManager.CheckFopVersion(_http, _config, _log));
            string fop = File.ReadAllText(Path.Combine(_config.ClientBaseFolder, "Фоп.txt"));
            Assert.Contains("PARAM\t5f0c1a01-3b7e-4c1d-9a2e-000000000001\tADSK_Типоразмер\tTEXT", fop);

            // Current: kept, not downloaded again.
            File.AppendAllText(Path.Combine(_config.ClientBaseFolder, "Фоп.txt"), "#kept");
            // The "#kept" marker is still at the end after this call, so a file that is already
            // current is left alone.
            Assert.True(await FileVersionsManager.CheckFopVersion(_http, _config, _log));
            Assert.EndsWith("#kept", File.ReadAllText(Path.Combine(_config.ClientBaseFolder, "Фоп.txt")));

            string plugin = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "symerel-1.1.0.0.zip");
            // Any leftover zip is deleted first, so the assertions below reflect this run only.
            if (File.Exists(plugin)) File.Delete(plugin);
            await FileVersionsManager.CheckPluginVersion(_http, "1.1.0.0");
            Assert.False(File.Exists(plugin));
            await FileVersionsManager.CheckPluginVersion(_http, "1.0.0.0");
            Assert.True(File.Exists(plugin));
            File.Delete(plugin);

            var mapper = new FopMapperService(_config, _http, _log);
            // Loading mappings for a FOP name that has no settings file yet must create that file
            // and fill it from the server.
            mapper.LoadMappings("user-fop.txt");
            Assert.True(File.Exists(mapper.GetSettingsFilePath()));
            Assert.Equal(Guid.Parse("5f0c1a04-3b7e-4c1d-9a2e-000000000004"), mapper.GetMap("Диаметр присоединения").SourceParameterFopGuid);
        }
        /// <summary>Job 10 from the external event on, once per mark: a build from the parsed mark and a build without families.</summary>
        private async Task<(ResultsOfLoading Result, Application App, Document Project, string UserFop)> LoadThroughExternalEvent(bool useMapping, params string[] marks)
        {
            string userFop = Path.Combine(_config.ClientBaseFolder, "user-fop.txt");
            Directory.CreateDirectory(_config.ClientBaseFolder);
            // A tab-separated shared-parameter file with one group and one TEXT parameter; its
            // GUID is the mapping target set further down.
            File.WriteAllText(userFop, "*META\tVERSION\tMINVERSION\nMETA\t2\t1\n*GROUP\tID\tNAME\nGROUP\t1\tМои\n" +
                "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\nPARAM\t0d6f37a0-1111-4a4b-8c8c-000000000001\tМой_Типоразмер\tTEXT\t\t1\n");
            // The add-in's temp folder (LocalApplicationData\Temp), there on Windows.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp"));
            // Puts the add-in's Фоп.txt in the client folder before any family is loaded.
            Assert.True(await FileVersionsManager.CheckFopVersion(_http, _config, _log));

            // Points Revit at the user's FOP; both loading tests assert it still points there
            // afterwards.
            var app = new Application { SharedParametersFilename = userFop };
            var uiApp = new UIApplication(app);
            var watcher = new ProjectWatcher();
            watcher.InitializeWithUiApp(uiApp);
            // The title "Проект" reappears in result.ProjectInfo.DocumentTitle.
            var project = app.NewProjectDocument("Проект.rvt");

            var mapper = new FopMapperService(_config, _http, _log);
            mapper.LoadMappings(userFop);
            mapper.SetIsUseMapping(useMapping);
            // Maps the add-in parameter written to Фоп.txt as ADSK_Типоразмер onto the user's
            // Мой_Типоразмер; the mapping-mode test shows it takes effect only when useMapping is
            // true.
            mapper.UpdateMapping(Guid.Parse("5f0c1a01-3b7e-4c1d-9a2e-000000000001"), Guid.Parse("0d6f37a0-1111-4a4b-8c8c-000000000001"));

            var handler = new LoadSymbolsEventHandler(new RevitDataLoadingService(uiApp, _http, mapper, new DialogService(_config), _log, watcher));
            // The callback overwrites this on every mark, so the returned value is the result of
            // the last mark.
            ResultsOfLoading result = null;
            foreach (string mark in marks)
            {
                // As BaseEquipmentSymbolsViewModel.OnMarkParsing makes the build from the server's answer (the model's one family fits).
                var parsed = await _http.MarkParsing(new MarkParsingRequest { EquipmentId = 101, Mark = mark });
                var build = new CompleteSymbolBuild
                {
                    EquipmentId = 101, Mark = parsed.OriginalMark, Symbol = parsed.SelectedSymbol, EngineOrDrive = parsed.SelectedEngine,
                    Parameters = parsed.EquipmentParameters.Select(a => new ResolvedParameter(a))
                        .Concat(parsed.EngineParameters.Select(a => new ResolvedParameter(a) { IsEngineOwner = true })).ToList(),
                    Families = await _http.GetFamiliesByEquipmentIdAsync(101),
                };
                // Has no Families and no Symbol; its result sits under key -1 and is asserted as
                // not loaded.
                var withoutFamily = new CompleteSymbolBuild { EquipmentId = 101, Mark = "ВК 125", Parameters = new() };
                // Configure must come before Raise; the error callback rethrows, so a failure
                // inside the handler fails the test.
                handler.Configure(101, new List<CompleteSymbolBuild> { build, withoutFamily }, r => result = r, ex => throw ex);
                ExternalEvent.Create(handler).Raise();
            }
            // The tests read result right after this, so they depend on Raise having run the
            // handler by the time the loop ends.
            return (result, app, project, userFop);
        }

        /// <summary>
        /// Assert.Single fails unless the project holds exactly one type, which fits the one-mark
        /// mapping test.
        /// </summary>
        private static FamilySymbol LoadedType(Document project) => Assert.Single(new FilteredElementCollector(project).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>());

        [Fact]
        public async Task LoadFamily_FromExternalEvent_TypeWithParametersInProject()
        {
            var (result, app, project, userFop) = await LoadThroughExternalEvent(false, "ВР 300-45-315-L750", "ВР 300-45-400-L500");

            // Results are keyed by family file id: 503 is the family that was loaded, and -1 is
            // the build without a family.
            Assert.True(result.Results[503].IsLoaded);
            Assert.False(result.Results[-1].IsLoaded);
            Assert.Equal("Проект", result.ProjectInfo.DocumentTitle);
            // Loading must not leave Revit pointing at the add-in's own FOP.
            Assert.Equal(userFop, app.SharedParametersFilename);

            var types = new FilteredElementCollector(project).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().ToList();
            // The first size stays; the family's own type of the second mark, named in another case, is the one configured.
            Assert.Equal(new[] { "ВР 300-45-315-L750", "ВР 300-45-400-l500" }, types.Select(t => t.Name));
            var type = types[1];
            Assert.Equal("ВР 300-45", type.Family.Name);
            Assert.Equal("400", type.LookupParameter("ADSK_Типоразмер").AsString());                     // shared, by FOP GUID
            // For example, 400 mm / 304.8 ≈ 1.312336 ft, compared to 9 decimal places.
            Assert.Equal(400 / 304.8, type.LookupParameter("ADSK_Диаметр присоединения").AsDouble(), 9); // mm to feet
            Assert.Equal(500 / 304.8, type.LookupParameter("SYM_Длина вставки").AsDouble(), 9);          // the family's own, made non-shared
            Assert.Equal(85, type.LookupParameter("Масса").AsDouble(), 9);                              // the family's own, no classifier
            Assert.Equal(1, type.LookupParameter("SYM_Обратный клапан").AsInteger());                   // Yes/No given as true
            Assert.Equal(3000, type.LookupParameter("SYM_Частота вращения").AsInteger());                // by spec and group
            var temp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp");
            // The family file copied into the temp folder for loading must be gone once loading is
            // done.
            Assert.Empty(Directory.GetFiles(temp, "ВР 300-45*"));
        }

        [Fact]
        public async Task LoadFamily_InMappingMode_KeepsUserFopAndMapsParameters()
        {
            var (result, app, project, userFop) = await LoadThroughExternalEvent(true, "ВР 300-45-400-L500");

            Assert.True(result.Results[503].IsLoaded);
            Assert.Equal(userFop, app.SharedParametersFilename);
            var type = LoadedType(project);
            Assert.Equal("400", type.LookupParameter("Мой_Типоразмер").AsString());
            // In mapping mode the value goes only to the user's parameter, so the add-in's shared
            // parameter is never added.
            Assert.Null(type.LookupParameter("ADSK_Типоразмер"));
        }

        [Fact]
        public void SymbolGroups_ThatResolveToOneFile_ShareIt()
        {
            var alone = new CompleteSymbolBuild { Mark = "ВР 300-45-315-L750", Families = new() { new FamilyDto { FileId = 503 } } };
            var picked = new CompleteSymbolBuild { Mark = "ВР 300-45-400-L500", Families = new() { new FamilyDto { FileId = 503 }, new FamilyDto { FileId = 501 } } };

            // Both builds resolve to file 503 under this selector, because it takes the first
            // family of each candidate list.
            var groups = new RevitDataLoadingService(null, null, null, null, null, null)
                .GetSymbolsGroupedBySelectedFamily(new() { alone, picked }, (families, symbols) => families[0]);

            // One group must hold both builds, in input order.
            Assert.Equal(new[] { alone, picked }, Assert.Single(groups).Value.Symbols);
        }
    }
}
