/*
 * Filter over one component parameter. It holds the parameter, its selectable options and the
 * chosen option id, and raises a filter-changed notice when the choice changes.
 */
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using System.Collections.ObjectModel;

namespace RevitPluginCore.Models.Filters
{
    /// <summary>
    /// Фильтр-тип параметра No_Components_Type
    /// </summary>
    public class FilterComponentParameter : FilterBaseModel
    {
        public ParameterDto Parameter { get; set; } = null;
        public ObservableCollection<OptionDto> Options { get; set; } = new ObservableCollection<OptionDto>();
        private int? _selectedOptionId;
        public int? SelectedOptionId
        {
            get => _selectedOptionId;
            set
            {
                // The filter-changed notice is raised only when SetProperty reports a change.
                if (SetProperty(ref _selectedOptionId, value))
                {
                    RaiseFilterChanged();
                }
            }
        }

        /// <summary>
        /// Сбрасывает выбранное значение
        /// </summary>
        public override void ResetCore()
        {
            // Writes the field directly, so only the property notification fires and
            // RaiseFilterChanged is not called on reset.
            _selectedOptionId = null;
            OnPropertyChanged(nameof(SelectedOptionId));
        }
    }
}
