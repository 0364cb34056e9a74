/*
 * A parameter option with filter state. It adds an enabled flag that notifies only on a real
 * change, plus id sets for the source symbols, the source engines and the engine rules that block
 * the option.
 */
using RevitPluginCore.Models.Dto;
using System.Collections.Generic;

namespace RevitPluginCore.Models.Filters
{
    /// <summary>
    /// Опция параметра
    /// </summary>
    public class FilterOption : ParameterOptionDto
    {
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// Hash sets keep each id once, so recording the same source twice has no effect.
        /// </summary>
        public HashSet<int> SourceSymbolIds { get; set; } = new HashSet<int>();
        public HashSet<int> SourceEngineIds { get; set; } = new HashSet<int>();
        public HashSet<int> BlockedByEngineRules { get; set; } = new HashSet<int>();

    }
}
