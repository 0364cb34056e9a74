/*
 * Filter by component type. It exposes the available component types and the selected type id,
 * raises a filter-changed notice when the selection changes, and clears the selection on reset.
 */
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using System.Collections.ObjectModel;

namespace RevitPluginCore.Models.Filters
{
    /// <summary>
    /// Фильтр-тип компонента
    /// </summary>
    internal class FilterComponentType : FilterBaseModel
    {
        /// <summary>
        /// Название фильтра
        /// </summary>
        public string Name { get; } = "Тип компонента";

        private int? _selectedTypeId = null;
        public int? SelectedTypeId
        {
            get => _selectedTypeId;
            set
            {
                if (SetProperty(ref _selectedTypeId, value))
                {
                    RaiseFilterChanged();
                }
            }
        }

        private ObservableCollection<ComponentTypeDto> _componentTypes;
        public ObservableCollection<ComponentTypeDto> ComponentTypes
        {
            get => _componentTypes;
            set
            {
                // Unlike the selection, this setter has no equality check, so it notifies even
                // when the same instance is assigned again.
                _componentTypes = value;
                OnPropertyChanged(nameof(ComponentTypes));
            }
        }

        /// <summary>
        /// Сбрасывает выбранное значение
        /// </summary>
        public override void ResetCore()
        {
            // Clears the field without going through the setter, so resetting announces the new
            // value but raises no filter-changed notice.
            _selectedTypeId = null;
            OnPropertyChanged(nameof(SelectedTypeId));
        }
    }
}
