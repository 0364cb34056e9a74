using RevitPluginCore.Models.Dto;
using System.Collections.Generic;

namespace RevitPluginCore.Models.Requests
{
    public class MarkVerifyResult
    {
        /// <summary>
        /// Оригинальный Mark
        /// </summary>
        public string OriginalMark { get; set; } = string.Empty;

        /// <summary>
        /// Id Оборудования
        /// </summary>
        public int EquipmentId { get; set; }

        /// <summary>
        /// Информация об оборудовании
        /// </summary>
        public EquipmentDto Equipment { get; set; }

        /// <summary>
        /// Результат верификации (True = существует, False = не существует)
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Список параметров из MarkItems
        /// </summary>
        public List<ParameterOptionDto> MarkParameters { get; set; } = new();

        /// <summary>
        /// Список параметров оборудования
        /// </summary>
        public List<EquipmentParameterOptionDto> EquipmentParameters { get; set; } = new();

        /// <summary>
        /// Список параметров Обмотки/Привода
        /// </summary>
        public List<ParameterOptionDto> EngineParameters { get; set; } = new();

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string Error { get; set; } = string.Empty;

        /// <summary>
        /// Найденные проблемы (например, неизвестные токены)
        /// </summary>
        public string Issues { get; set; } = string.Empty;

        /// <summary>
        /// Выбранный типоисполнение
        /// </summary>
        public SymbolDto SelectedSymbol { get; set; }

        /// <summary>
        /// Выбранный двигатель
        /// </summary>
        public EngineOrDriveDto SelectedEngine { get; set; }


        /// <summary>
        /// The counts and the Has* flags are set separately from the lists and the selected items,
        /// so they can disagree with them.
        /// </summary>
        public int TotalParametersCount { get; set; }
        public int EquipmentParametersCount { get; set; }
        public int EngineParametersCount { get; set; }
        public bool HasSymbol { get; set; }
        public bool HasEngine { get; set; }
    }
}
