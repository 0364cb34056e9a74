namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Опция параметра оборудования
    /// </summary>
    public class EquipmentParameterOptionDto : ParameterOptionDto
    {
        /// <summary>
        /// Значение вводит пользователь
        /// </summary>
        public bool IsUserEntering { get; set; }

        /// <summary>
        /// Параметр без значения
        /// </summary>
        public bool IsEmpty { get; set; }
    }
}
