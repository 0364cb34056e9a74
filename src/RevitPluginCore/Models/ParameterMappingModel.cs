/*
 * Bindable mapping from a source parameter to a target GUID. The display name of the target is
 * looked up in a GUID-to-name dictionary passed in at construction.
 */
using System.Collections.Generic;
using System;
using RevitPluginCore.Models.Common;

namespace RevitPluginCore.Models
{
    internal class ParameterMappingModel : BaseModel
    {
        /// <summary>
        /// May be null; in that case every set target is shown by its GUID string.
        /// </summary>
        private readonly Dictionary<Guid, string> _revitParamsDict;

        // Свойства, которые передают методу
        public Guid? SourceFopParameterGuid { get; set; }
        public string SourceParameterName { get; set; }
        public string SourceParameterClassificator { get; set; }

        private Guid? _targetFopParameterGuid;
        public Guid? TargetFopParameterGuid
        {
            get => _targetFopParameterGuid;
            set => SetProperty(ref _targetFopParameterGuid, value);
        }

        // Свойство для отображения
        public string TargetFopParameterName
        {
            get
            {
                // Null and Guid.Empty both mean no target, so the display text is empty.
                if (TargetFopParameterGuid == null || TargetFopParameterGuid == Guid.Empty)
                    return string.Empty;

                if (_revitParamsDict != null && _revitParamsDict.TryGetValue(TargetFopParameterGuid.Value, out var name))
                    return name;

                // A GUID missing from the dictionary is shown in its string form, so an unknown
                // target still displays something.
                return TargetFopParameterGuid.Value.ToString();
            }
        }

        public ParameterMappingModel(Dictionary<Guid, string> revitParamsDict)
        {
            _revitParamsDict = revitParamsDict;
        }

        /// <summary>
        /// Unlike the property setter, this also announces TargetFopParameterName, so a bound
        /// display name refreshes when the GUID changes.
        /// </summary>
        public void UpdateTargetGuid(Guid? newGuid)
        {
            if (_targetFopParameterGuid != newGuid)
            {
                _targetFopParameterGuid = newGuid;
                OnPropertyChanged(nameof(TargetFopParameterGuid));
                OnPropertyChanged(nameof(TargetFopParameterName));
            }
        }
    }
}
