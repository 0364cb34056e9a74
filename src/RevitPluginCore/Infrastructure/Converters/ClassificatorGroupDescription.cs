/*
 * Supplies the WPF collection-view group name for items that are parameter DTOs or filter
 * parameters. It uses the classificator display name, then the raw classificator, then an empty
 * string. SortComparerByClassificator reuses the same lookup, so the sort order lines up with the
 * groups.
 */
using System.ComponentModel;
using System.Globalization;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;

namespace RevitPluginCore.Infrastructure.Converters
{
    /// <summary>
    /// Группировка параметров и фильтров по классификатору
    /// </summary>
    public class ClassificatorGroupDescription : GroupDescription
    {
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
            => GetClassificator(item);

        /// <summary>
        /// Отображаемое имя классификатора, иначе сам классификатор
        /// </summary>
        internal static string GetClassificator(object item)
        {
            ParameterDto parameter = item as ParameterDto ?? (item as FilterParameter)?.Parameter;
            return parameter?.ClassificatorDisplayName ?? parameter?.Classificator ?? string.Empty;
        }
    }
}
