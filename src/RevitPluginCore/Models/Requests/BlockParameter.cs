using RevitPluginCore.Models.Dto;
using System.Data.Common;
using System.Globalization;
using System.Text.Json.Serialization;

namespace RevitPluginCore.Models.Requests
{
    public class BlockParameter
    {
        /// <summary>
        /// Значение параметра
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Отображаемое имя параметра (для UI)
        /// </summary>
        [JsonIgnore]
        public string DisplayName { get; set; }

        /// <summary>
        /// Newtonsoft reads JsonIgnore from its own namespace. This file imports the
        /// System.Text.Json attribute, so whether these fields are left out depends on which
        /// serializer runs.
        /// </summary>
        [JsonIgnore]
        public EquipmentParameterOptionDto TargetParameter { get; set; }

        [JsonIgnore]
        public bool? IsInstance { get; set; }

        /// <summary>
        /// Получить значение как конкретный тип
        /// </summary>
        public T GetValue<T>()
        {
            // Only an exact type match passes; a boxed int asked for as a double returns 0, with
            // no conversion.
            return Value is T typedValue ? typedValue : default(T);
        }

        /// <summary>
        /// Преобразовать значение в double (для чисел и строк)
        /// </summary>
        public double? AsDouble()
        {
            return Value switch
            {
                double d => d,
                int i => i,
                long l => l,
                float f => f,
                string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) => result,
                _ => null
            };
        }
    }
}
