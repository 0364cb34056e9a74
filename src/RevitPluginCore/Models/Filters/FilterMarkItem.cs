using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using System.Collections.ObjectModel;

namespace RevitPluginCore.Models.Filters
{
    /// <summary>
    /// Обертка над MarkItemDto с поддержкой фильтров для привязки в XAML
    /// </summary>
    public class FilterMarkItem : BaseModel
    {
        /// <summary>
        /// Исходные данные
        /// </summary>
        public MarkItemDto MarkItem { get; }

        /// <summary>
        /// Фильтр-параметр, связанный со свойством ParameterForFilterId
        /// </summary>
        public FilterParameter FilterParameter { get; }

        // ===== ПРОИЗВОДНЫЕ СВОЙСТВА ДЛЯ ПРИВЯЗКИ В XAML =====

        /// <summary>
        /// Текст для отображения в маркировке (с учётом префикса, имени параметра и суффикса)
        /// </summary>
        public string DisplayText
        {
            // Trim drops the edge spaces left by an empty prefix or suffix, e.g. prefix "" and
            // name "500" give "500".
            get => $"{MarkItem.Prefix} {GetParameterName()} {MarkItem.Suffix}".Trim();
        }

        /// <summary>
        /// Позиция в маркировке
        /// </summary>
        public int Position => MarkItem.Position;

        /// <summary>
        /// Есть ли связанный фильтр
        /// </summary>
        public bool HasFilter => FilterParameter != null;

        // ===== СВОЙСТВА ДЛЯ РАБОТЫ С ФИЛЬТРОМ =====

        /// <summary>
        /// Доступные опции (для ComboBox)
        /// </summary>
        public ObservableCollection<FilterOption> Options => FilterParameter?.Options;

        /// <summary>
        /// Выбранная опция (для ComboBox SelectedItem)
        /// </summary>
        public FilterOption SelectedOption
        {
            get => FilterParameter?.SelectedOption;
            set
            {
                // With no filter, assignments are ignored silently and the getter returns null.
                if (FilterParameter != null && FilterParameter.SelectedOption != value)
                {
                    FilterParameter.SelectedOption = value;
                    OnPropertyChanged(nameof(SelectedOption));
                    OnPropertyChanged(nameof(DisplayText));
                }
            }
        }

        /// <summary>
        /// Вводит ли пользователь данные
        /// </summary>
        public bool IsUserEntering => FilterParameter?.IsUserEntering ?? false;

        /// <summary>
        /// Пользовательский ввод (для TextBox)
        /// </summary>
        public string UserInput
        {
            get => FilterParameter?.UserInput;
            set
            {
                if (FilterParameter != null && FilterParameter.UserInput != value)
                {
                    FilterParameter.UserInput = value;
                    OnPropertyChanged(nameof(UserInput));
                    OnPropertyChanged(nameof(DisplayText));
                }
            }
        }

        /// <summary>
        /// Видимость блока фильтра
        /// </summary>
        public bool IsVisible
        {
            // A mark item without a filter counts as visible.
            get => FilterParameter?.IsVisible ?? true;
            set
            {
                if (FilterParameter != null && FilterParameter.IsVisible != value)
                {
                    FilterParameter.IsVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        // ===== ИНИЦИАЛИЗАЦИЯ =====

        public FilterMarkItem(MarkItemDto markItem, FilterParameter filterParameter = null)
        {
            MarkItem = markItem;
            FilterParameter = filterParameter;

            // Подписываемся на изменения фильтра
            if (FilterParameter != null)
            {
                // The handler raises all four properties for any filter change. The filter holds a
                // reference to this wrapper for as long as it lives.
                FilterParameter.PropertyChanged += (s, e) =>
                {
                    OnPropertyChanged(nameof(SelectedOption));
                    OnPropertyChanged(nameof(UserInput));
                    OnPropertyChanged(nameof(IsVisible));
                    OnPropertyChanged(nameof(DisplayText)); // ← Когда меняется выбор в фильтре, меняется DisplayText
                };
            }
        }

        // ===== МЕТОДЫ =====

        private string GetParameterName()
        {
            if (FilterParameter != null)
            {
                if (FilterParameter.IsUserEntering)
                {
                    // Для ввода пользователя: показываем введённый текст или имя параметра
                    return FilterParameter.UserInput ?? FilterParameter.Parameter?.ParameterName ?? MarkItem.ParameterName;
                }
                else if (FilterParameter.SelectedOption != null)
                {
                    // Для выбора из ComboBox: показываем OptionName или имя параметра
                    return FilterParameter.SelectedOption.OptionName ?? FilterParameter.Parameter?.ParameterName ?? MarkItem.ParameterName;
                }
                else
                {
                    // Если ничего не выбрано - показываем имя параметра
                    return FilterParameter.Parameter?.ParameterName ?? MarkItem.ParameterName;
                }
            }

            // Если нет фильтра - просто имя параметра из MarkItem
            return MarkItem.ParameterName;
        }
    }
}
