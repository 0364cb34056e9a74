/*
 * Filter over one parameter that holds either a choice from a list of options or free user input,
 * with an integer min–max range shown as text and as a tooltip. Changing the selected option or
 * the user input raises a property notice and then SelectionChanged. SelectionChanged passes the
 * parameter name and the current value, which comes from the input when IsUserEntering is set and
 * from the option name otherwise. ResetCore clears the choice and then asks the owner to reset
 * through RaiseResetRequested.
 */
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RevitPluginCore.Models.Filters
{
    /// <summary>
    /// Фильтр-параметр
    /// </summary>
    public class FilterParameter : FilterBaseModel
    {
        public EquipmentParameterOptionDto EquipmentSourceParameter { get; set; }
        public ParameterDto Parameter { get; set; } = null;
        public ObservableCollection<FilterOption> Options { get; set; } = new ObservableCollection<FilterOption>();
        public HashSet<int> BlockedByParameterIds { get; set; } = new HashSet<int>();
        /// <summary>
        /// Receives the parameter name and the new value; the value is null when nothing is chosen
        /// or entered.
        /// </summary>
        public event Action<string, string> SelectionChanged;

        public bool CanReset
        {
            // A list filter with one option or none counts as fixed and cannot be reset, while a
            // user-entry filter always can. For example, a list with three options gives true.
            get => Options.Count > 1 || IsUserEntering;
        }

        /// <summary>
        /// Параметр является приоритетным
        /// </summary>
        public bool IsPriority { get; set; } = false;

        /// <summary>
        /// Является ли параметр обмоткой
        /// </summary>
        public bool IsEngineOwner { get; set; } = false;

        /// <summary>
        /// Автоматически ли был выбран параметр
        /// </summary>
        public bool IsSingleOptionAutoSelected { get; set; }

        /// <summary>
        /// Вводит ли пользователь данные
        /// </summary>
        public bool IsUserEntering { get; set; }

        /// <summary>
        /// Пустой ли параметр
        /// </summary>
        public bool IsEmpty { get; set; }

        public int Priority { get; set; }
        
        /// <summary>
        /// Both texts depend on MinValue and MaxValue, which is why those setters also announce
        /// them. For 10 and 50 the range text reads (10–50).
        /// </summary>
        public string MinMaxRangeText => $"({MinValue}–{MaxValue})";
        public string MinMaxTooltip => $"Допустимый диапазон: {MinValue} — {MaxValue}";
        private int _minValue;
        public int MinValue
        {
            get => _minValue;
            set
            {
                if (_minValue != value)
                {
                    _minValue = value;
                    OnPropertyChanged(nameof(MinValue));
                    OnPropertyChanged(nameof(MinMaxRangeText));
                    OnPropertyChanged(nameof(MinMaxTooltip));
                }
            }
        }

        private int _maxValue;
        public int MaxValue
        {
            get => _maxValue;
            set
            {
                if (_maxValue != value)
                {
                    _maxValue = value;
                    OnPropertyChanged(nameof(MaxValue));
                    OnPropertyChanged(nameof(MinMaxRangeText));
                    OnPropertyChanged(nameof(MinMaxTooltip));
                }
            }
        }

        private FilterOption _selectedOption;
        public FilterOption SelectedOption
        {
            get => _selectedOption;
            set
            {
                if (_selectedOption != value)
                {
                    _selectedOption = value;
                    OnPropertyChanged(nameof(SelectedOption));
                    OnSelectionChanged();
                }
            }
        }

        private string _userInput;
        public string UserInput
        {
            get => _userInput;
            set
            {
                if (_userInput == value)
                    return;

                _userInput = value;
                OnPropertyChanged(nameof(UserInput));
                OnSelectionChanged();
            }
        }

        private void OnSelectionChanged()
        {
            string value = IsUserEntering ? UserInput : SelectedOption?.OptionName;
            // Parameter must be set before any selection or input change, because its name is read
            // here without a null check.
            SelectionChanged?.Invoke(Parameter.ParameterName, value);
        }

        /// <summary>
        /// Сбрасывает выбранное значение
        /// </summary>
        public override void ResetCore()
        {
            // Returns early when nothing can be reset, for example a list filter with exactly one
            // option and no user entry.
            if (!CanReset) return;
            // With a single option the selection is kept, so a one-option filter that is reset
            // together with user input keeps its chosen value.
            if (Options.Count > 1)
                SelectedOption = null;
            UserInput = null;
            // Called even when the setters above changed nothing, so listeners always get at least
            // one notice with a null value. When the setters did change something, listeners
            // receive the notice more than once.
            OnSelectionChanged();
            // Raised last, after the value is cleared, so handlers of the reset request see the
            // empty state.
            RaiseResetRequested();
        }
    }
}
