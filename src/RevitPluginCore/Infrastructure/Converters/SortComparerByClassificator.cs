/*
 * Orders parameter DTOs and filter parameters for a collection view. Items are compared first by
 * the same classificator name used for grouping, case-insensitively in the current culture, and
 * then by parameter name with natural number ordering.
 */
using System;
using System.Collections;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;

namespace RevitPluginCore.Infrastructure.Converters
{
    /// <summary>
    /// Сортировка по классификатору, внутри группы — по имени параметра
    /// </summary>
    public class SortComparerByClassificator : IComparer
    {
        private readonly NaturalStringComparer _nameComparer = new NaturalStringComparer();

        public int Compare(object x, object y)
        {
            int result = string.Compare(ClassificatorGroupDescription.GetClassificator(x),
                ClassificatorGroupDescription.GetClassificator(y), StringComparison.CurrentCultureIgnoreCase);

            return result != 0 ? result : _nameComparer.Compare(GetName(x), GetName(y));
        }

        /// <summary>
        /// Items of another type, or without a parameter or name, get an empty name, so they sort
        /// before named items within their group.
        /// </summary>
        private static string GetName(object item)
            => (item as ParameterDto ?? (item as FilterParameter)?.Parameter)?.ParameterName ?? string.Empty;
    }
}
