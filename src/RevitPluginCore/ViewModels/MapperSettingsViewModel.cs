/*
 * Lets the user assign a target shared parameter to each stored source parameter mapping and save
 * the result. The constructor loads the target options from the user's FOP file and the stored
 * mappings from IFopMapperService, both ordered by name. Selecting a mapping copies its target
 * into SelectedTargetGuid for editing. ApplyMappingCommand writes the edited value back and clears
 * the selection. SaveCommand passes every mapping to the service and then persists them.
 */
using RevitPluginCore.Commands;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Infrastructure.Extensions;
using RevitPluginCore.Infrastructure.Handlers;
using RevitPluginCore.Models;
using RevitPluginCore.Services.Revit.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace RevitPluginCore.ViewModels
{
    internal class MapperSettingsViewModel : BaseViewModel
    {
        private readonly IFopMapperService _fopMapperService;
        private readonly ILogService _logService;
        public ICommand SaveCommand { get; }
        public ICommand ApplyMappingCommand { get; }
        /// <summary>
        /// This is the combo box source: a leading Guid.Empty entry with an empty name, followed by
        /// the parameters read from the file.
        /// </summary>
        public List<KeyValuePair<Guid?, string>> RevitParamsDictForCombo { get; private set; }
        public ObservableCollection<ParameterMappingModel> Mappings { get; set; } = new ObservableCollection<ParameterMappingModel>();
        public Guid? SelectedTargetGuid { get => _selectedTargetGuid; set { _selectedTargetGuid = value; OnPropertyChanged(nameof(SelectedTargetGuid)); } }
        private Guid? _selectedTargetGuid;
        public ParameterMappingModel SelectedMapping 
        { 
            get => _selectedMapping; 
            set 
            { 
                _selectedMapping = value;
                // The edited target follows the newly selected mapping, or becomes null when the
                // selection is cleared. Both properties are then announced, and the apply
                // command's CanExecute is queried again.
                _selectedTargetGuid = value?.TargetFopParameterGuid;
                OnPropertyChanged(nameof(SelectedMapping));
                OnPropertyChanged(nameof(SelectedTargetGuid));
                ((RelayCommand)ApplyMappingCommand).RaiseCanExecuteChanged();

            } 
        }
        private ParameterMappingModel _selectedMapping;
        private readonly NaturalStringComparer naturalStringComparer = new NaturalStringComparer();
        public MapperSettingsViewModel(IFopMapperService fopMapperService, ILogService logService)
        {
            _fopMapperService = fopMapperService;
            _logService = logService;
            // Options are ordered by name with NaturalStringComparer and then put into a
            // dictionary keyed by parameter GUID. The same dictionary is also passed to each
            // ParameterMappingModel.
            Dictionary<Guid, string> revitParamsFromFile = _fopMapperService.ReadRevitSharedParametersFromFile(_fopMapperService.GetUserFopFilePath()).OrderBy(kvp => kvp.Value, naturalStringComparer).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            RevitParamsDictForCombo = new List<KeyValuePair<Guid?, string>> { new KeyValuePair<Guid?, string>(Guid.Empty, string.Empty) };
            if (revitParamsFromFile != null) RevitParamsDictForCombo.AddRange(revitParamsFromFile.Select(kvp => new KeyValuePair<Guid?, string> (kvp.Key, kvp.Value)));
            var mappings = _fopMapperService.GetAllMappings().OrderBy(el => el.SourceParameterName, naturalStringComparer);
            Mappings.Clear();
            foreach (var mapping in mappings)
            {
                var mappingModel = new ParameterMappingModel(revitParamsFromFile)
                {
                    SourceFopParameterGuid = mapping.SourceParameterFopGuid,
                    SourceParameterName = mapping.SourceParameterName,
                    SourceParameterClassificator = mapping.SourceParameterClassificator,
                    TargetFopParameterGuid = mapping.TargetFopParameterGuid
                };
                this.Mappings.Add(mappingModel);
            }
            this.SaveCommand = new RelayCommand(obj => SaveSettings(obj), obj => true);
            this.ApplyMappingCommand = new RelayCommand(obj => ApplyMapping(obj), obj => this.SelectedMapping is not null);
        }

        private void ApplyMapping(object obj)
        {
            if (this.SelectedMapping == null) return;
            // Choosing the blank combo entry passes Guid.Empty, not null. Clearing SelectedMapping
            // afterwards also sets SelectedTargetGuid to null and disables this command.
            this.SelectedMapping.UpdateTargetGuid(SelectedTargetGuid);
            this.SelectedMapping = null;
        }

        private void SaveSettings(object obj) 
        {
            var mappingsToSave = this.Mappings.Select(m => new ParameterMapping()
            {
                SourceParameterFopGuid = m.SourceFopParameterGuid,
                SourceParameterName = m.SourceParameterName,
                SourceParameterClassificator = m.SourceParameterClassificator,
                TargetFopParameterGuid = m.TargetFopParameterGuid,
                TargetFopParameterName = m.TargetFopParameterName
            }).ToList();
            // Both calls run before their results are combined, so the file save is attempted even
            // if updating the mappings failed. The info message appears only when both calls
            // return true.
            bool updateMappings = _fopMapperService.UpdateMappings(mappingsToSave);
            bool saveToFile = _fopMapperService.SaveCurrentMappings();
            if (updateMappings && saveToFile) _logService.ShowInfo("Настройки сохранены.");
            else _logService.ShowError("Не удалось сохранить настройки.");
        }
    }
}
