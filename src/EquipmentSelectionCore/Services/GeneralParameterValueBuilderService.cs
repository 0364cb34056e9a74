/*
 * Builds an equipment item's mark and its description text from a resolved configuration. The mark
 * follows the order of the mark items. Each item finds its parameter by id, or else by name
 * ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;

namespace EquipmentSelectionCore.Services
{
    internal class GeneralParameterValueBuilderService : IGeneralParameterValueBuilderService
    {
        public string BuildMarkingString(EquipmentDataDto equipmentData, List<ResolvedParameter> configuration)
        {
            var parts = equipmentData.EquipmentMarkItems
                .OrderBy(m => m.Position)
                .Select(m =>
                {
                    // A position tied to no parameter is plain text (prefix and suffix only).
                    if (m.ParameterForFilterId == null && string.IsNullOrEmpty(m.ParameterName))
                        return m.Prefix + m.Suffix;

                    // When several entries match, the first one wins.
                    var value = configuration.FirstOrDefault(p => m.ParameterForFilterId != null
                            ? p.ParameterId == m.ParameterForFilterId
                            : string.Equals(p.ParameterName, m.ParameterName, StringComparison.OrdinalIgnoreCase))?.OptionName;

                    // A missing value prints "[---]" without its prefix or suffix. Example: prefix
                    // "-" with value "400" gives "-400".
                    return string.IsNullOrEmpty(value) ? "[---]" : m.Prefix + value + m.Suffix;
                });

            return string.Concat(parts);
        }

        public string BuildDescriptionString(EquipmentDto equipment, IEnumerable<ResolvedParameter> parameters)
        {
            // TrimEnd drops the trailing space left when an option has no unit.
            var values = parameters.Select(p => $"{p.ParameterName}: {p.OptionName} {p.OptionUnit}".TrimEnd());
            return $"{equipment?.Name} {string.Join(", ", values)}".Trim();
        }
    }
}
