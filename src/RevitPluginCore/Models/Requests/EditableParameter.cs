using RevitPluginCore.Models.Common;
using System;
using System.Globalization;

namespace RevitPluginCore.Models.Requests
{
    /// <summary>
    /// Класс, который связывается с UI и позволяет редактировать параметр без рефлексии.
    /// </summary>
    public class EditableParameter : BaseModel
    {
        public string Key { get; }                 // Уникальное имя
        public string DisplayName { get; }         // Читаемое имя для UI
        public Type ValueType { get; }             // Тип значения — для привязки и валидации
        private object _value;
        private readonly Action<object> _onValueChanged;

        public object Value
        {
            get => _value;
            set
            {
                // Compared before conversion, so a string equal in value to the stored number
                // still counts as a change.
                if (Equals(_value, value)) return;

                // The value is stored in ValueType, then pushed back through the callback in that
                // same type.
                _value = ConvertValue(value, ValueType); // ✅ конвертируем

                OnPropertyChanged();
                _onValueChanged?.Invoke(_value);
            }
        }

        public EditableParameter(string key, object value, string displayName, Type valueType, Action<object> onValueChanged)
        {
            Key = key;
            DisplayName = displayName;
            ValueType = valueType;
            _value = ConvertValue(value, valueType); // ✅ конвертируем initial value
            _onValueChanged = onValueChanged;
        }
        public static EditableParameter FromEntry(string key, object value, string displayName, Action<object> setter)
        {
            // The type is fixed by the first value; a null start makes the parameter a string for
            // good.
            var type = value?.GetType() ?? typeof(string);
            return new EditableParameter(key, value, displayName, type, setter);
        }

        private static object ConvertValue(object value, Type targetType)
        {
            if (value is null || targetType.IsInstanceOfType(value))
                return value;

            try
            {
                // Если целевой тип — double, а значение string — парсим
                if (targetType == typeof(double) && value is string s)
                    return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? d : 0.0;

                // Если целевой тип — int
                if (targetType == typeof(int) && value is string si)
                    return int.TryParse(si, out int i) ? i : 0;

                // Если целевой тип — bool
                if (targetType == typeof(bool) && value is string sb)
                    return bool.TryParse(sb, out bool b) && b;

                // Общий случай: Convert.ChangeType
                return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            }
            catch
            {
                // When conversion throws, the raw value is kept, so Value may then not match
                // ValueType.
                return value; // не смогли конвертировать — отдаём как есть
            }
        }
    }
}
