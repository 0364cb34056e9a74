/*
 * Downloads family files for a set of requested symbols, edits their types and parameters in Revit
 * family documents, and loads the edited families into the active or selected project.
 * LoadAndModifyFamilyAsync points the application at a downloaded shared parameter file when
 * mapping is off, groups symbols by the family file they resolve to, hands the groups to
 * SetSymbols, and afterwards points back to the original file if it still exists. For each file,
 * SetSymbols downloads and opens the family, has the server check its existing parameters, then
 * for each symbol creates or activates a type and runs its parameters through a retrying queue
 * that creates, converts or fills family parameters. Every commit goes through
 * GetFailureHandlingOptions, so all transactions report to one failures preprocessor, whose
 * failures are copied into each family's result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Exceptions;
using MoreLinq;
using RevitPluginCore.Infrastructure.Extensions;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.Revit.Extensions;
using RevitPluginCore.Services.Revit.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RevitPluginCore.Services.Revit
{
    /// <summary>
    /// Per-run state (equipment id, mapping flag, project document, failures preprocessor) lives in
    /// fields that LoadAndModifyFamilyAsync overwrites at its start, so two overlapping runs on one
    /// instance would share them.
    /// </summary>
    internal class RevitDataLoadingService : IRevitDataLoadingService
    {
        /// <summary>
        /// Supplies the Revit Application used to open family files, to read and set the shared
        /// parameter file name, and to open that file.
        /// </summary>
        private readonly UIApplication _uiApplication;

        private readonly IHttpProvider _httpProvider;
        private readonly IFopMapperService _fopMapperService;
        private readonly IDialogService _dialogService;
        private readonly ILogService _logger;
        private readonly IProjectWatcher _projectWatcher;

        /// <summary>
        /// Sent with the parameter names in CheckFamilyParameters; set at the start of each load
        /// run.
        /// </summary>
        private int _equipmentId;
        /// <summary>
        /// Read once per run; when true the shared parameter file is not swapped and GUIDs come
        /// from the mapper's target GUID instead of the parameter's own FOPGuid.
        /// </summary>
        private bool _isUseMapping;

        /// <summary>
        /// Attached to every transaction commit through GetFailureHandlingOptions;
        /// StartParameterHandling sets its CurrentContext while a queued parameter is committed,
        /// and SetSymbols reads and clears its CollectedFailures after each project load.
        /// </summary>
        private CustomFailuresPreprocessor failuresPreprocessor;
        /// <summary>
        /// The project that modified families are loaded into and whose project information is
        /// returned.
        /// </summary>
        private Document _projectDocument;

        public RevitDataLoadingService(
            UIApplication uiApplication,
            IHttpProvider httpProvider,
            IFopMapperService fopMapperService,
            IDialogService dialogService,
            ILogService logger,
            IProjectWatcher projectWatcher)
        {
            _uiApplication = uiApplication;
            _httpProvider = httpProvider;
            _fopMapperService = fopMapperService;
            _dialogService = dialogService;
            _logger = logger;
            _projectWatcher = projectWatcher;

            // Created here as well as at each run, so GetFailureHandlingOptions never attaches a
            // null preprocessor.
            failuresPreprocessor = new CustomFailuresPreprocessor();
        }

        /// <summary>
        /// Runs a whole load: setup of per-run fields, shared parameter file swap, grouping,
        /// per-family editing and loading, restoring the file, then reading project information;
        /// each key of the result dictionary is a family file id, plus -1 when some symbols had no
        /// families.
        /// </summary>
        public ResultsOfLoading LoadAndModifyFamilyAsync(int equipmentId, List<CompleteSymbolBuild> symbolList)
        {
            _equipmentId = equipmentId;
            // The project is chosen once here, so all families of this run go into the same
            // document even if the active document changes meanwhile.
            _projectDocument = _projectWatcher.GetActiveOrSelectedDocument();
            _isUseMapping = _fopMapperService.GetIsUseMapping();
            var loadResults = new Dictionary<int, FamilyLoadResult>();
            var application = _uiApplication.Application;

            ///Сохраняет текущее состояние
            var baseFileNameFOP = application.SharedParametersFilename;
            _logger.LogWarning("FOP [base] => " + baseFileNameFOP);
            // A fresh preprocessor per run keeps failures left over from an earlier run out of
            // this run's results.
            failuresPreprocessor = new CustomFailuresPreprocessor();

            try
            {
                ///Если выбранному ФОП соответствует картаж - запрос ФОПов не производится.
                var groupedSymbols = GetSymbolsGroupedBySelectedFamily(symbolList, _dialogService.ShowFamilyPicker);
                // Stays empty when mapping is on, because then the user's own shared parameter
                // file is used as is.
                string tempFileNameFOP = string.Empty;
                if (!_isUseMapping)
                {
                    tempFileNameFOP = _httpProvider.GetFopFile();
                    // A null download result sets an empty file name rather than null.
                    application.SharedParametersFilename = tempFileNameFOP ?? "";
                    _logger.LogWarning("FOP [current] => " + tempFileNameFOP);
                }

                // OpenSharedParameterFile reads whichever file is set at this moment, the
                // downloaded one when mapping is off, so this call has to come after the swap; a
                // null result reaches SetSymbols, where each symbol then fails its own check.
                loadResults = SetSymbols(groupedSymbols, loadResults, application.OpenSharedParameterFile());
            }
            finally
            {
                // Restoring runs in finally so an exception during grouping or loading still puts
                // the original file name back; when mapping is on nothing was swapped and nothing
                // is restored.
                if (!_isUseMapping)
                {
                    // If the original path no longer exists, the application keeps pointing at the
                    // downloaded file and the user is only warned.
                    if (System.IO.File.Exists(baseFileNameFOP))
                    {
                        application.SharedParametersFilename = baseFileNameFOP;
                        _logger.LogWarning("FOP [returned-base] => " + baseFileNameFOP);
                    }
                    else
                        _logger.ShowWarning("Ваш файл общих параметров не был найден, вместо него был загружен файл общих параметров Autodesk 2021г.");
                }
            }

            // Symbols whose Families is null were dropped during grouping, so one entry under key
            // -1 marks that some symbols could not be loaded; symbols with an empty family list
            // are dropped there too but do not add this entry.
            if (symbolList.Any(a => a.Families == null)) loadResults.Add(-1, new FamilyLoadResult(false, null));

            // Read after all loads, so the returned project information reflects the families just
            // loaded.
            ProjectInfoDto projectInfo = ProjectInfoReader.GetAllProjectInformation(_projectDocument);

            return new ResultsOfLoading() { ProjectInfo = projectInfo, Results = loadResults };
        }

        /// <summary> Groups all symbols by their family files </summary>
        ///  If the number of families corresponding to one symbol is greater than 1,
        ///  the user is asked to select the appropriate family file
        public Dictionary<int, FamilySymbolGroup> GetSymbolsGroupedBySelectedFamily(
            List<CompleteSymbolBuild> symbolList,
            Func<List<FamilyDto>, List<CompleteSymbolBuild>, FamilyDto?> pickFamilyFunc)
        {
            // Only symbols with at least one family can be grouped; the rest get no entry of their
            // own in the results.
            var validSymbols = symbolList
                .Where(s => s.Families?.Any() == true)
                .ToList();

            var groups = new Dictionary<string, List<CompleteSymbolBuild>>();
            var familiesByKey = new Dictionary<string, List<FamilyDto>>();

            foreach (var symbol in validSymbols)
            {
                // The key is the sorted, comma-joined file ids, so symbols listing files 7 and 3
                // in either order share the key "3,7" and the picker is shown once for them.
                var fileIdsKey = string.Join(",", symbol.Families
                    .Select(f => f.FileId)
                    .OrderBy(id => id));

                if (!groups.ContainsKey(fileIdsKey))
                {
                    groups[fileIdsKey] = new List<CompleteSymbolBuild>();
                    // The family list of the first symbol with a given key stands for the whole
                    // group; later symbols with the same key only add themselves.
                    familiesByKey[fileIdsKey] = symbol.Families;
                }

                groups[fileIdsKey].Add(symbol);
            }

            var groupedSymbols = new Dictionary<int, FamilySymbolGroup>();

            foreach (var kvp in groups)
            {
                var families = familiesByKey[kvp.Key];
                var symbols = kvp.Value;

                FamilyDto? selectedFamily;

                // A single candidate is taken without asking; with two or more the picker chooses
                // for all symbols of the group at once.
                if (families.Count == 1)
                {
                    selectedFamily = families[0];
                }
                else
                {
                    selectedFamily = pickFamilyFunc(families, symbols);

                    // When the picker returns null the whole group is skipped, and its symbols get
                    // no load result at all.
                    if (selectedFamily == null)
                        continue;
                }

                // Two groups that resolve to the same file are merged here by key: the later
                // group's symbols join those of the earlier one.
                if (groupedSymbols.TryGetValue(selectedFamily.FileId, out var sameFileGroup))
                    sameFileGroup.Symbols.AddRange(symbols);
                else
                    groupedSymbols[selectedFamily.FileId] =
                        new FamilySymbolGroup(selectedFamily.FileId, selectedFamily.FileName, symbols);
            }

            return groupedSymbols;
        }

        /// <summary>
        /// Processes each family file in turn and fills loadResults, which starts with the results
        /// collected so far and is returned with one entry per processed file id.
        /// </summary>
        private Dictionary<int, FamilyLoadResult> SetSymbols(
            Dictionary<int, FamilySymbolGroup> groupedSymbols,
            Dictionary<int, FamilyLoadResult> loadResults,
            DefinitionFile definitionFile)
        {
            foreach (KeyValuePair<int, FamilySymbolGroup> keyValuePair in groupedSymbols)
            {
                int familyId = keyValuePair.Key;
                FamilySymbolGroup group = keyValuePair.Value;
                Document? familyDoc = null;
                string tempFilePath = string.Empty;

                try
                {
                    // The entry is added as a failure first, so a family that fails at any later
                    // step still reports false; only a completed project load overwrites it.
                    loadResults.Add(familyId, new FamilyLoadResult(false, null));

                    // The download runs on a pool thread and this thread blocks until it finishes,
                    // so the rest of the method stays synchronous on the calling thread.
                    Task.Run(() =>
                    {
                        tempFilePath = _httpProvider.GetFamilyFileAsync(familyId, $"{group.FamilyFileName}.rfa").GetAwaiter().GetResult();
                        return Task.CompletedTask;
                    }).GetAwaiter().GetResult();

                    // The continue still runs the finally block below, which skips the delete
                    // because the path is empty and still shows the balloon.
                    if (string.IsNullOrEmpty(tempFilePath) || !File.Exists(tempFilePath))
                    {
                        _logger.ShowError($"Не удалось скачать файл семейства ({familyId} - {group.FamilyFileName}.rfa).");
                        continue;
                    }

                    try
                    {
                        // An open failure is shown to the user and leaves familyDoc null, so the
                        // editing block is skipped and the family keeps its false result.
                        familyDoc = _uiApplication.Application.OpenDocumentFile(tempFilePath);
                    }
                    catch (Exception ex)
                    {
                        _logger.ShowError(ex, $"Не удалось открыть файл семейства ({familyId} - {group.FamilyFileName}.rfa).");
                    }

                    if (familyDoc != null)
                    {
                        // The group wraps every per-symbol and delete transaction so that
                        // Assimilate can merge them into one undo step before the document is
                        // saved.
                        using (TransactionGroup tg = new TransactionGroup(familyDoc, "Configure geometry safely"))
                        {
                            tg.Start();

                            // Runs before any type is created, so server-checked parameters are
                            // set up once per family, without values, for all of its types.
                            var checkedParameters = CheckFamilyParameters(familyDoc, definitionFile);

                            foreach (CompleteSymbolBuild symbol in group.Symbols)
                            {
                                try
                                {
                                    // Each symbol gets its own type transaction; the parameter
                                    // queue opens further transactions only after this one is
                                    // committed.
                                    using (Transaction txType = new Transaction(familyDoc, $"Create new type {symbol.Mark}"))
                                    {
                                        txType.Start();
                                        // Sets the family's current type, which every later
                                        // FamilyManager.Set in this symbol's parameter handling
                                        // writes into.
                                        CreateNewFamilySymbol(familyDoc, symbol);

                                        txType.Commit(GetFailureHandlingOptions(txType));

                                        // The type is already committed at this point, so a
                                        // missing shared parameter file leaves the new type in
                                        // place and only its parameters are skipped, through the
                                        // generic catch below.
                                        if (definitionFile == null)
                                            throw new System.InvalidOperationException("Не удалось открыть ваш файл общих параметров.");

                                        // Names and non-null FOPGuids that occur more than once
                                        // among this symbol's parameters.
                                        var duplicateNames = symbol.Parameters
                                            .GroupBy(p => p.ParameterName)
                                            .Where(g => g.Count() > 1)
                                            .Select(g => g.Key);

                                        var duplicateGuids = symbol.Parameters
                                            .GroupBy(p => p.FOPGuid)
                                            .Where(g => g.Count() > 1)
                                            .Select(g => g.Key)
                                            .Where(g => g != null);

                                        // A duplicated parameter owned by IsEngineOwner is renamed
                                        // with a suffix and loses its GUID, so it becomes a
                                        // separate non-shared parameter: with two parameters named
                                        // "Mass", the owner one becomes "Mass э.д./и.м" and the
                                        // other keeps the name.
                                        var oldParameters = symbol.Parameters
                                            .Select(p =>
                                            {
                                                if ((duplicateNames.Contains(p.ParameterName) || duplicateGuids.Contains(p.FOPGuid)) && p.IsEngineOwner)
                                                {
                                                    return new ResolvedParameter(p)
                                                    {
                                                        ParameterName = p.ParameterName + " э.д./и.м",
                                                        FOPGuid = null
                                                    };
                                                }
                                                return p;
                                            })
                                            .ToList();

                                        _logger.LogInfo($"ParameterWorkUp started");

                                        // Each parameter starts at attempt 0; the queue lets one
                                        // that fails to commit be retried after the others.
                                        var pending = new Queue<(ResolvedParameter, int)>(oldParameters.Select(p => (p, 0)));
                                        StartParameterHandling(definitionFile, familyDoc, pending);

                                        _logger.LogInfo($"ParameterWorkUp ended");
                                        _logger.LogInfo($"Symbol {symbol.Mark} configured");
                                    }
                                }
                                catch (InternalException ex) when (ex.Message.Contains("Error in readParamDatabase"))
                                {
                                    // This specific internal error is only logged, while any other
                                    // exception is shown to the user; in both cases processing
                                    // goes on with the next symbol.
                                    _logger.LogWarning(ex);
                                }
                                catch (Exception ex)
                                {
                                    _logger.ShowError(ex);
                                }
                            }

                            // Runs after all symbols, so types created or reused for the requested
                            // marks survive and all other named types are removed.
                            using (Transaction txDelete = new Transaction(familyDoc, "Remove Default Type"))
                            {
                                txDelete.Start();
                                RemoveDefaultFamilySymbol(familyDoc, group.Symbols.Select(a => a.Mark));
                                txDelete.Commit(GetFailureHandlingOptions(txDelete));

                                // Merges every transaction in the group into one, then saves to
                                // the downloaded temp path, which is the file LoadFamily reads
                                // next.
                                tg.Assimilate();
                                familyDoc.Save();

                                FamilyLoadOptions loadOptions = new FamilyLoadOptions();
                                using (Transaction txLoad = new Transaction(_projectDocument, "Load Modified Family"))
                                {
                                    txLoad.Start();
                                    // Loads the saved family file into the project in its own
                                    // project transaction, using the load options of
                                    // FamilyLoadOptions.
                                    bool success = _projectDocument.LoadFamily(tempFilePath, loadOptions, out Family loadedFamily);
                                    _projectDocument.Regenerate();
                                    // An error posted during the commit rolls the load back, so
                                    // the family then counts as not loaded.
                                    success &= txLoad.Commit(GetFailureHandlingOptions(txLoad)) == TransactionStatus.Committed;

                                    // Failures collected up to and during this project commit are
                                    // copied into the result before they are cleared, so each
                                    // family reports only its own failures.
                                    loadResults[familyId] = new FamilyLoadResult(success,
                                        failuresPreprocessor.CollectedFailures.ToDictionary());

                                    failuresPreprocessor.CollectedFailures.Clear();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.ShowError(ex);
                }
                finally
                {
                    // Closing without saving is wrapped so a failing close cannot stop the file
                    // cleanup or the next family.
                    if (familyDoc != null)
                    {
                        try { familyDoc.Close(false); }
                        catch { }
                        familyDoc = null;
                    }

                    // Removes the temp family file and its numbered backup copies once the
                    // document is closed.
                    if (!string.IsNullOrEmpty(tempFilePath))
                        DeleteRevitBackups(tempFilePath);

                    // A short balloon appears after each family, whether it loaded, failed or was
                    // skipped.
                    var balloon = new Autodesk.Internal.InfoCenter.ResultItem { Title = "End." };
                    Autodesk.Windows.ComponentManager.InfoCenterPaletteManager.Configuration.BalloonDisplayPeriod = 1;
                    Autodesk.Windows.ComponentManager.InfoCenterPaletteManager.Configuration.BalloonTransparency = 80;
                    Autodesk.Windows.ComponentManager.InfoCenterPaletteManager.ShowBalloon(balloon);
                }
            }

            return loadResults;
        }

        /// <summary>
        /// Обработка "нерешенных" параметров (Для КЖ)
        /// </summary>
        private void StartParameterHandling(DefinitionFile definitionFile, Document familyDoc,
            Queue<(ResolvedParameter, int)> pending, bool syncValues = true)
        {
            // The retry limit is the starting queue size, so with three parameters a failing one
            // is tried at most three times, and a single parameter gets just one attempt; an empty
            // queue does nothing.
            int maxRetries = pending.Count;
            while (pending.Count > 0)
            {
                var (parameter, attempt) = pending.Dequeue();
                attempt++;
                // The context tells the preprocessor which parameter and which attempt the
                // failures of this commit belong to.
                failuresPreprocessor.CurrentContext = (parameter.ParameterName, attempt, maxRetries);

                using (Transaction transaction = new Transaction(familyDoc, $"Parameter: {parameter.ParameterName}"))
                {
                    transaction.Start();

                    ParameterWorkUp(familyDoc, parameter, definitionFile, syncValues);

                    var status = transaction.Commit(GetFailureHandlingOptions(transaction));

                    // A rolled back parameter goes to the back of the queue with its attempt
                    // count, so other parameters are committed before it is tried again; after the
                    // last allowed attempt it is dropped silently.
                    if (status != TransactionStatus.Committed && attempt < maxRetries)
                    {
                        pending.Enqueue((parameter, attempt));
                    }
                }

                // Cleared after every item, so failures outside this loop carry no parameter
                // context.
                failuresPreprocessor.CurrentContext = null;
            }
        }

        /// <summary>
        /// Проверка параметра в БД
        /// </summary>
        private IEnumerable<ResolvedParameter> CheckFamilyParameters(Document familyDoc,
            DefinitionFile definitionFile)
        {
            // Only user parameters are sent for checking; built-in ones are left out by
            // CollectFamilyParameters.
            var familyParameter = CollectFamilyParameters(familyDoc);
            var parametersNames = familyParameter.Select(a => a.Parameter.Definition.Name);

            var checkedParameters = new List<ParameterDto>();
            Task.Run(() =>
            {
                // Blocks on the HTTP check the same way the family download does; a null result
                // counts the same as an empty one.
                checkedParameters = _httpProvider.CheckParameters(_equipmentId, parametersNames).GetAwaiter().GetResult();
                return Task.CompletedTask;
            }).GetAwaiter().GetResult();

            if (checkedParameters != null && checkedParameters.Any())
            {
                // Each returned parameter is marked IsEmpty, so even if values were written,
                // SetParameterValue would skip it unless it is user-entered.
                var analogues = checkedParameters.Select(a => new ResolvedParameter(a) { IsEmpty = true });
                var pending = new Queue<(ResolvedParameter, int)>(analogues.Select(p => (p, 0)));

                // syncValues false means these parameters are only created or converted; no values
                // are set for them.
                StartParameterHandling(definitionFile, familyDoc, pending, syncValues: false);

                return analogues;
            }

            return Array.Empty<ResolvedParameter>();
        }

        /// <summary> Собирает пользовательские параметры семейства и признак наличия у них формулы. </summary>
        public List<(FamilyParameter Parameter, bool IsFormula)> CollectFamilyParameters(Document familyDoc)
        {
            var result = new List<(FamilyParameter, bool)>();

            // A null or non-family document gives an empty list instead of an exception.
            if (familyDoc == null || !familyDoc.IsFamilyDocument)
            {
                _logger?.LogWarning("Документ не является семейством или равен null.");
                return result;
            }

            var familyManager = familyDoc.FamilyManager;

            if (familyManager == null)
            {
                return result;
            }

            foreach (FamilyParameter famParam in familyManager.Parameters)
            {
                if (famParam?.Definition == null)
                {
                    continue;
                }

                // A definition tied to a built-in parameter is skipped; parameters the user added
                // have INVALID here and are kept.
                if (famParam.Definition is InternalDefinition idef && idef.BuiltInParameter != BuiltInParameter.INVALID)
                {
                    continue;
                }

                // An empty or null formula counts as no formula.
                bool isFormula = !string.IsNullOrEmpty(famParam.Formula);
                result.Add((famParam, isFormula));
            }

            return result;
        }

        private void RemoveDefaultFamilySymbol(Document familyDoc, IEnumerable<string?> currentMarks)
        {
            FamilyManager familyManager = familyDoc.FamilyManager;
            // The types are copied into a list first, so deleting types in the loop does not
            // change what is being enumerated.
            var types = familyManager.Types.Cast<FamilyType>().ToList();

            // Every type not in the requested marks is deleted, but a type whose name is empty or
            // whitespace is kept. Marks match ignoring case, as CreateNewFamilySymbol reuses types.
            var typesForDelete = types
                .Where(type => !currentMarks.Contains(type.Name, StringComparer.OrdinalIgnoreCase) &&
                        !string.IsNullOrEmpty(new string([.. type.Name.Where(c => !char.IsWhiteSpace(c))])));

            foreach (FamilyType type in typesForDelete)
            {
                try
                {
                    // FamilyManager can only delete its current type, so each doomed type is made
                    // current first; a type that cannot be deleted is reported and the loop moves
                    // on.
                    familyManager.CurrentType = type;
                    familyManager.DeleteCurrentType();
                }
                catch (Exception ex)
                {
                    _logger.ShowError(ex);
                }
            }
        }

        private void CreateNewFamilySymbol(Document familyDoc, CompleteSymbolBuild item)
        {
            FamilyManager familyManager = familyDoc.FamilyManager;

            // Matching ignores case, so mark "A-1" reuses an existing type named "a-1" instead of
            // creating a second one.
            if (familyManager.Types.Cast<FamilyType>().Any(ft => ft.Name.Equals(item.Mark, StringComparison.OrdinalIgnoreCase)))
            {
                FamilyType symbol = familyManager.Types.Cast<FamilyType>().First(ft => ft.Name.Equals(item.Mark, StringComparison.OrdinalIgnoreCase));
                familyManager.CurrentType = symbol;
                _logger.LogInfo("Symbol activated");
            }
            else
            {
                // Either way the type ends up current, which is what later value writes depend on.
                FamilyType newType = familyManager.NewType(item.Mark);
                familyManager.CurrentType = newType;
            
                _logger.LogInfo($"Symbol {item.Mark} created");
            }
        }

        private void DeleteRevitBackups(string mainFilePath)
        {
            if (string.IsNullOrEmpty(mainFilePath) || !File.Exists(mainFilePath))
                return;

            // Revit keeps backups next to the file as name.NNNN.rfa, so for "Pump.rfa" the pattern
            // "Pump.*.rfa" also finds "Pump.0001.rfa".
            string dir = Path.GetDirectoryName(mainFilePath);
            string baseName = Path.GetFileNameWithoutExtension(mainFilePath);

            var files = new List<string>();

            files.Add(mainFilePath);

            // When the main file is already gone the method returns earlier, so its backups are
            // left in place.
            string[] modified = Directory.GetFiles(
                dir,
                baseName + ".*.rfa"
            );

            files.AddRange(modified);

            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex);
                }
            }
        }

        #region ParameterConfigure

        /// <summary>
        /// Adds a shared parameter from the shared parameter file, or falls back to a non-shared
        /// one when no definition carries the GUID; returns null when a parameter with the
        /// definition's name already exists or on any error.
        /// </summary>
        private FamilyParameter CreateSharedParameter(Document doc, ResolvedParameter parameter,
            DefinitionFile myDefFile)
        {
            try
            {
                ExternalDefinition externalDefinition = null;
                var mapping = _fopMapperService.GetMap(parameter.ParameterName);

                // The mapper's target GUID is used only with mapping on and a map entry present;
                // otherwise the parameter's own FOPGuid is cast, which must then have a value.
                Guid guid = (_isUseMapping && mapping != null) ? (Guid)mapping.TargetFopParameterGuid : (Guid)parameter.FOPGuid;
                // Groups are searched in order and the first definition with the GUID wins.
                foreach (DefinitionGroup group in myDefFile.Groups)
                {
                    externalDefinition = group.Definitions
                              .Cast<ExternalDefinition>()
                              .FirstOrDefault(d => d.GUID == guid);

                    if (externalDefinition != null)
                        break;
                }

                if (externalDefinition == null)
                {
                    return CreateNonSharedParameter(doc, parameter);
                }

                if (doc.IsFamilyDocument)
                {
                    var famManager = doc.FamilyManager;

                    var alreadyExists = famManager.Parameters.Cast<FamilyParameter>()
                        .Any(p => p.Definition.Name == externalDefinition.Name);

                    if (!alreadyExists)
                    {
                        // A parameter already bound to this GUID is returned as is; only when none
                        // exists is the definition added with its own parameter group.
                        FamilyParameter param = famManager.get_Parameter(guid) ?? famManager.AddParameter(externalDefinition, externalDefinition.ParameterGroup, parameter.IsInstance);

                        if (param != null)
                        {
                            _logger.LogInfo($"CreateSharedParameter => \"{param.Definition.Name}\"");
                            return param;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.ShowError(ex, $"CreateSharedParameter failed \"{parameter.ParameterName}\"");
            }

            return null;
        }

        /// <summary>
        /// Adds a non-shared family parameter built from the parameter's spec and group ids;
        /// returns null when a parameter with the plain ParameterName already exists, or on any
        /// error.
        /// </summary>
        private FamilyParameter CreateNonSharedParameter(Document doc, ResolvedParameter parameter)
        {
            try
            {
                if (doc.IsFamilyDocument)
                {
                    var fm = doc.FamilyManager;

                    var alreadyExists = fm.Parameters.Cast<FamilyParameter>()
                                .Any(p => p.Definition.Name == parameter.ParameterName);

                    if (!alreadyExists)
                    {
                        string specString = parameter.SpecTypeId;
                        string groupString = parameter.GroupTypeId;

                        ForgeTypeId specForgeId;

                        //Некоторые типы данных параметра лежат внутри специального класса
                        string[] parts = specString.Split('.');
                        // A two-part spec names a nested class and one of its static properties,
                        // so "Boolean.YesNo" resolves to SpecTypeId.Boolean.YesNo.
                        if (parts.Length == 2)
                        {
                            string outerClassName = parts[0];
                            string propName = parts[1];

                            Type outerClassType = typeof(SpecTypeId)
                                .GetNestedType(outerClassName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

                            var prop = outerClassType
                                .GetProperty(propName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

                            specForgeId = prop.GetValue(null) as ForgeTypeId;



                        }
                        else
                        {

                            // A one-part spec such as "Length" is read as a static property of
                            // SpecTypeId itself; an unknown name leaves specForgeId null.
                            var prop = typeof(SpecTypeId)
                                .GetProperty(specString, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

                            specForgeId = prop?.GetValue(null) as ForgeTypeId;
                        }

                        // The group string is used directly as a ForgeTypeId, and a group that
                        // cannot be assigned by the user is replaced by General below.
                        var groupForgeId = new ForgeTypeId(groupString);

                        FamilyParameter param = null;
                        // With classifier "K1" and name "Mass" this gives "K1_Mass"; without a
                        // classifier it is just "Mass".
                        string parameterName = !string.IsNullOrEmpty(parameter.Classificator)
                            ? parameter.Classificator + "_" + parameter.ParameterName
                            : parameter.ParameterName;
                        // The classifier prefix is added only when UseClassificator is set;
                        // ParameterWorkUp looks up the same name.
                        string paramName = parameter.UseClassificator ? parameterName : parameter.ParameterName;

                        if (fm.IsUserAssignableParameterGroup(groupForgeId))
                        {
                            param = fm.AddParameter(
                        paramName,
                            groupForgeId,
                            specForgeId,
                            parameter.IsInstance
                          );
                        }
                        else
                        {
                            param = fm.AddParameter(
                        paramName,
                                GroupTypeId.General,
                                specForgeId,
                                parameter.IsInstance
                            );
                        }

                        if (param != null)
                        {
                            _logger.LogInfo($"CreateNonSharedParameter => \"{param.Definition.Name}\"");
                            return param;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.ShowError(ex, $"CreateNonSharedParameter failed \"{parameter.ParameterName}\"");
            }

            return null;
        }

        /// <summary>
        /// Brings one parameter into the family: finds it by GUID or by name, converts an existing
        /// one between shared and non-shared if needed, or creates it, and then writes its value
        /// into the current type when asked; errors are shown and never thrown.
        /// </summary>
        private void ParameterWorkUp(Document doc, ResolvedParameter parameter, DefinitionFile definitionFile,
            bool syncValues = true)
        {
            try
            {
                if (!doc.IsFamilyDocument)
                    return;

                var famManager = doc.FamilyManager;

                // The name CreateNonSharedParameter gives: prefixed by the classifier only when
                // UseClassificator is set and a classifier is present.
                var fullName = parameter.UseClassificator && !string.IsNullOrEmpty(parameter.Classificator)
                    ? $"{parameter.Classificator}_{parameter.ParameterName}"
                    : parameter.ParameterName;

                // The mapper is asked by the original name, before any classifier prefix.
                var mapping = _fopMapperService.GetMap(parameter.ParameterName);

                // hasFop and fopGuid come from the same source: the map's target GUID when mapping
                // is on and a map entry exists, otherwise the parameter's FOPGuid.
                bool hasFop = (_isUseMapping && mapping != null)
                              ? mapping.TargetFopParameterGuid != null
                              : parameter.FOPGuid != null;
                Guid? fopGuid = (_isUseMapping && mapping != null)
                                ? mapping.TargetFopParameterGuid
                                : parameter.FOPGuid;

                FamilyParameter existingParam;

                if (!hasFop)
                {
                    existingParam = famManager.get_Parameter(fullName);
                }
                else
                {
                    // The GUID lookup comes first; a parameter that exists only under the name is
                    // found by the fallback and then converted to shared by SyncParameter.
                    existingParam = famManager.get_Parameter((_isUseMapping && mapping != null)
                                     ? mapping.TargetFopParameterGuid.Value
                                     : parameter.FOPGuid.Value)
                                    ?? famManager.get_Parameter(fullName);
                }

                bool isExistingShared = existingParam?.IsShared ?? false;

                FamilyParameter workParam = null;
                if (existingParam != null)
                {
                    workParam = SyncParameter(doc, parameter, definitionFile,
                        hasFop, fopGuid, existingParam, isExistingShared);
                }
                else
                {
                    if (hasFop)
                        workParam = CreateSharedParameter(doc, parameter, definitionFile);
                    else
                        workParam = CreateNonSharedParameter(doc, parameter);
                }

                // Only type parameters get values here, and they go into whichever type
                // CreateNewFamilySymbol made current.
                if (syncValues && workParam != null && !parameter.IsInstance)
                {
                    SetParameterValue(doc, parameter, famManager, workParam, workParam.StorageType);
                }
            }
            catch (Exception ex)
            {
                _logger.ShowError(ex, $"ParameterWorkUp failed \"{parameter.ParameterName}\"");
            }
        }

        /// <summary>
        /// Keeps an existing parameter when its shared state already matches the target; otherwise
        /// replaces it with a shared or non-shared version, and returns null when no shared
        /// definition is found or on error.
        /// </summary>
        private FamilyParameter SyncParameter(Document doc, ResolvedParameter parameter,
            DefinitionFile definitionFile,
            bool isTargetShared, Guid? fopGuid,
            FamilyParameter existingParam, bool isExistingShared)
        {
            var famManager = doc.FamilyManager;
            try
            {
                // When both sides are shared or both non-shared the parameter is returned
                // untouched, with its name, group and type-or-instance setting unchanged.
                if (isExistingShared != isTargetShared)
                {
                    var groupForgeId = new ForgeTypeId(parameter.GroupTypeId);
                    var paramGroup = famManager.IsUserAssignableParameterGroup(groupForgeId)
                        ? groupForgeId
                        : GroupTypeId.General;

                    if (isTargetShared)
                    {

                        ExternalDefinition externalDefinition = null;

                        foreach (DefinitionGroup group in definitionFile.Groups)
                        {
                            externalDefinition = group.Definitions
                                .Cast<ExternalDefinition>()
                                .FirstOrDefault(d => d.GUID == fopGuid);

                            if (externalDefinition != null)
                                break;
                        }

                        if (externalDefinition != null)
                        {
                            var oldName = existingParam.Definition.Name;

                            // A parameter driven by a formula has the formula cleared before the
                            // replace and set again on the new parameter, so the formula is
                            // carried over.
                            if (existingParam.IsDeterminedByFormula)
                            {
                                var formula = existingParam.Formula;
                                famManager.SetFormula(existingParam, null);

                                _logger.LogInfo($"SyncParameter \"{oldName}\" => \"{externalDefinition.Name}\"");
                                var newParam = famManager.ReplaceParameter(
                                    existingParam, externalDefinition, paramGroup, existingParam.IsInstance);
                                famManager.SetFormula(newParam, formula);

                                return newParam;
                            }

                            _logger.LogInfo($"SyncParameter \"{oldName}\" => \"{externalDefinition.Name}\"");
                            return famManager.ReplaceParameter(
                                existingParam, externalDefinition, paramGroup, parameter.IsInstance);
                        }
                    }
                    else
                    {
                        // ParameterWorkUp found the existing parameter under the name
                        // CreateNonSharedParameter gives, so ReplaceParameter itself makes the
                        // non-shared parameter under that same name.
                        var name = existingParam.Definition.Name;
                        _logger.LogInfo($"SyncParameter \"{name}\" => \"{name}\"");
                        return famManager.ReplaceParameter(
                            existingParam, name, paramGroup, existingParam.IsInstance);
                    }
                    // A shared target whose GUID is in no group of the file leaves the parameter
                    // unchanged and returns null, so no value is set for it.
                    return null;
                }

                return existingParam;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException ex)
            {
                // A Revit argument error gets a side-by-side description of target and existing
                // parameter, to show which property blocked the replacement.
                _logger.ShowError(ex, $"SyncParameter failed.\n" +
                    DescribeParameterComparison(parameter, isTargetShared, fopGuid, existingParam, isExistingShared, doc));
            }
            catch (Exception ex)
            {
                _logger.ShowError(ex, $"SyncParameter failed \"{parameter.ParameterName}\"");
            }

            return null;
        }

        /// <summary>
        /// Builds a three-line text: a header with the document title, then name, shared state,
        /// group and spec of the target parameter and of the existing one.
        /// </summary>
        private string DescribeParameterComparison(
            ResolvedParameter targetParam, bool isTargetShared, Guid? fopGuid,
            FamilyParameter existingParam, bool isExistingShared, Document doc)
        {
            var docTitle = doc?.Title ?? "Untitled";

            var targetName = targetParam.ParameterName;
            var targetShareType = isTargetShared
                ? (fopGuid.HasValue ? $"Shared (GUID: {fopGuid})" : "Shared (GUID missing!)")
                : "Non-shared";
            // Only the last dot-separated part of the spec is shown, so "Boolean.YesNo" appears as
            // "YesNo".
            var targetSpec = $"SpecTypeId: {targetParam.SpecTypeId?.Split('.').LastOrDefault() ?? "Unknown"}";
            var targetGroup = $"GroupTypeId: {targetParam.GroupTypeId}";

            var existingName = existingParam?.Definition?.Name ?? "<null>";
            var existingShareType = isExistingShared ? "Shared" : "Non-shared";
            // The existing parameter's spec is given by its storage type, as Text, Integer, Double
            // or ElementId.
            var existingSpec = existingParam?.Definition != null
                ? $"SpecTypeId: {existingParam.StorageType switch {
            StorageType.String => "Text",
            StorageType.Integer => "Integer",
            StorageType.Double => "Double",
            StorageType.ElementId => "ElementId",
            _ => existingParam.StorageType.ToString()
        }}"
                : "ParameterType: <null>";
            var existingGroup = LabelUtils.GetLabelForGroup(existingParam?.Definition?.GetGroupTypeId()) ?? "<null>";
            var existingInstance = existingParam?.IsInstance;

            return $"Parameter replacement comparison in document \"{docTitle}\":\n" +
                   $"  TARGET (new):   Name=\"{targetName}\", {targetShareType}, {targetGroup}, {targetSpec}\n" +
                   $"  EXISTING (old): Name=\"{existingName}\", {existingShareType}, {existingGroup}, {existingSpec}, IsInstance={existingInstance}";
        }

        /// <summary>
        /// Writes the parameter's value into the family's current type, choosing the conversion by
        /// storage type; failures are shown and do not stop the caller.
        /// </summary>
        private void SetParameterValue(Document doc, ResolvedParameter parameter, FamilyManager famMan,
            FamilyParameter famParam, StorageType storageType)
        {
            // Simplifies to: write unless the parameter is empty and not user-entered.
            if (!parameter.IsEmpty || (parameter.IsEmpty && parameter.IsUserEntering))
            {
                try
                {
                    // The storage type is matched by its lowercased enum name; "bool" and "yesno"
                    // are not StorageType names, so those cases never match and Yes/No values go
                    // through "integer".
                    switch (storageType.ToString().ToLowerInvariant())
                    {
                        case "string":
                            famMan.Set(famParam, parameter.OptionName);
                            break;

                        case "double":
                            // Parsing uses the invariant culture, so "12.5" is read but "12,5" is
                            // not, and an unparsed value leaves the parameter unchanged.
                            if (double.TryParse(parameter.IsUserEntering ? parameter.UserInputRaw : parameter.OptionName, NumberStyles.Float, CultureInfo.InvariantCulture, out double numVal))
                            {
                                // With a unit id the number is converted to Revit internal units,
                                // so 1000 in millimetres becomes about 3.28 feet; without one it
                                // is stored as given.
                                double converted = parameter.UnitTypeId != null
                                    ? UnitUtils.ConvertToInternalUnits(numVal, new ForgeTypeId(parameter.UnitTypeId))
                                    : numVal;
                                famMan.Set(famParam, converted);
                            }
                            break;

                        case "integer":
                            // Yes/No parameters store integers too, so true/false is written as 1/0.
                            string intText = parameter.IsUserEntering ? parameter.UserInputRaw : parameter.OptionName;
                            // The value "1" is stored as 1 and "true" as 1; text that is neither
                            // leaves the parameter unchanged.
                            if (int.TryParse(intText, out int intVal))
                                famMan.Set(famParam, intVal);
                            else if (bool.TryParse(intText, out bool yesNo))
                                famMan.Set(famParam, yesNo ? 1 : 0);
                            break;

                        case "bool":
                        case "yesno":
                            if (bool.TryParse(parameter.OptionName, out bool bVal))
                                famMan.Set(famParam, bVal ? 1 : 0);
                            break;

                        case "elementid":
                            string matName = parameter.IsUserEntering ? parameter.UserInputRaw : parameter.OptionName;

                            // The first material in the family document whose name matches,
                            // ignoring case, is used; if none matches only a warning is shown.
                            var materialElement = new FilteredElementCollector(doc)
                                .OfClass(typeof(Material))
                                .FirstOrDefault(m => m.Name.Equals(matName, StringComparison.OrdinalIgnoreCase));

                            using (var foundMaterial = materialElement as Material)
                            {
                                if (foundMaterial != null)
                                {
                                    famMan.Set(famParam, foundMaterial.Id);
                                }
                                else
                                {
                                    _logger.ShowWarning($"Материал '{matName}' не найден в документе.");
                                }
                            }
                            break;


                        default:
                            famMan.Set(famParam, parameter.OptionName);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _logger.ShowError(ex, $"SetParameterValue failed \"{parameter.ParameterName}\" = {(parameter.IsUserEntering ? parameter.UserInputRaw : parameter.OptionName)}");
                }
            }
        }

        #endregion

        /// <summary>
        /// All commits in this class pass these options: warnings are delayed, failure messages are
        /// cleared after a rollback, and failures go to the current preprocessor field, so a
        /// recreated preprocessor takes effect from the next commit on.
        /// </summary>
        private FailureHandlingOptions GetFailureHandlingOptions(Transaction tx)
        {
            FailureHandlingOptions failOpt = tx.GetFailureHandlingOptions();
            failOpt = failOpt.SetDelayedMiniWarnings(true);
            failOpt = failOpt.SetClearAfterRollback(true);
            failOpt = failOpt.SetFailuresPreprocessor(failuresPreprocessor);
            return failOpt;
        }
    }
}
