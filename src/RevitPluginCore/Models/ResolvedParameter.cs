/*
 * Parameter value resolved for a chosen type variant, built by copying fields from one of three
 * sources: a parameter option, an equipment parameter option, or a bare parameter definition.
 * Every constructor sets IsEngineOwner to false, so callers must mark engine-owned parameters
 * afterwards. The description flag reports changes through its own event rather than through
 * property notifications.
 */
using System;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using Autodesk.Revit.DB;

namespace RevitPluginCore.Models
{
    /// <summary>
    /// Модель параметра выбранного типоисполнения
    /// </summary>
    public class ResolvedParameter : ParameterOptionDto
    {
        // Конструктор для инициализации из ParameterOptionDto
        public ResolvedParameter(ParameterOptionDto parameterOption)
        {
            // Основные данные параметра
            ParameterId = parameterOption.ParameterId;
            ParameterName = parameterOption.ParameterName;
            ParameterAlias = parameterOption.ParameterAlias;
            Classificator = parameterOption.Classificator;
            ClassificatorDisplayName = parameterOption.ClassificatorDisplayName;

            // Данные опции
            OptionId = parameterOption.OptionId;
            OptionName = parameterOption.OptionName;
            OptionAlias = parameterOption.OptionAlias;
            // The source's Unit is copied into OptionUnit, a property declared on this class.
            OptionUnit = parameterOption.Unit;

            // Данные ведения в проекте
            BuiltInParameterGroup = parameterOption.BuiltInParameterGroup;
            ParameterType = parameterOption.ParameterType;
            DisplayUnitType = parameterOption.DisplayUnitType;
            GroupTypeId = parameterOption.GroupTypeId;
            SpecTypeId = parameterOption.SpecTypeId;
            UnitTypeId = parameterOption.UnitTypeId;
            FOPGuid = parameterOption.FOPGuid;
            IsInstance = parameterOption.IsInstance;

            // Пользовательский ввод данных
            IsUserEntering = false;
            // Fixed to false because a plain option carries no user-entry flag.
            IsEngineOwner = false;
            UseClassificator = parameterOption.UseClassificator;
        }

        // Новый конструктор для инициализации из EquipmentParameterOptionDto
        public ResolvedParameter(EquipmentParameterOptionDto parameterOption)
        {
            // Основные данные параметра
            ParameterId = parameterOption.ParameterId;
            ParameterName = parameterOption.ParameterName;
            ParameterAlias = parameterOption.ParameterAlias;
            Classificator = parameterOption.Classificator;
            ClassificatorDisplayName = parameterOption.ClassificatorDisplayName;

            // Данные опции
            OptionId = parameterOption.OptionId;
            OptionName = parameterOption.OptionName;
            OptionAlias = parameterOption.OptionAlias;
            OptionUnit = parameterOption.Unit;

            // Данные ведения в проекте
            BuiltInParameterGroup = parameterOption.BuiltInParameterGroup;
            ParameterType = parameterOption.ParameterType;
            DisplayUnitType = parameterOption.DisplayUnitType;
            GroupTypeId = parameterOption.GroupTypeId;
            SpecTypeId = parameterOption.SpecTypeId;
            UnitTypeId = parameterOption.UnitTypeId;
            FOPGuid = parameterOption.FOPGuid;
            IsInstance = parameterOption.IsInstance;

            // Пользовательский ввод данных
            IsUserEntering = parameterOption.IsUserEntering;
            // IsEmpty is copied only here, so parameters built by the other constructors keep the
            // default false.
            IsEmpty = parameterOption.IsEmpty;
            IsEngineOwner = false;
            UseClassificator = parameterOption.UseClassificator;
        }

        /// <summary>
        /// Built from the definition alone, so OptionId, OptionName, OptionAlias and OptionUnit
        /// keep their defaults, such as null for the strings.
        /// </summary>
        public ResolvedParameter(ParameterDto parameter)
        {
            // Основные данные параметра
            ParameterId = parameter.ParameterId;
            ParameterName = parameter.ParameterName;
            ParameterAlias = parameter.ParameterAlias;
            Classificator = parameter.Classificator;
            ClassificatorDisplayName = parameter.ClassificatorDisplayName;

            // Данные ведения в проекте
            BuiltInParameterGroup = parameter.BuiltInParameterGroup;
            ParameterType = parameter.ParameterType;
            DisplayUnitType = parameter.DisplayUnitType;
            GroupTypeId = parameter.GroupTypeId;
            SpecTypeId = parameter.SpecTypeId;
            UnitTypeId = parameter.UnitTypeId;
            FOPGuid = parameter.FOPGuid;
            IsInstance = parameter.IsInstance;

            // Пользовательский ввод данных
            IsUserEntering = false;
            IsEngineOwner = false;
            UseClassificator = parameter.UseClassificator;
        }

        /// <summary>
        /// Вводится ли параметр пользователем
        /// </summary>
        public bool IsUserEntering { get; set; }

        /// <summary>
        /// Пустой ли параметр
        /// </summary>
        public bool IsEmpty { get; set; }

        /// <summary>
        /// Является ли параметр принадлежащим двигателю/приводу
        /// </summary>
        public bool IsEngineOwner { get; set; }

        private bool _isIncludedInDescription;
        /// <summary>
        /// Receives ParameterId and the new flag value.
        /// </summary>
        public event Action<int, bool> IsIncludedInDescriptionChanged;

        /// <summary>
        /// Свойство указывающее включен ли как часть описания в маркировку
        /// </summary>
        public bool IsIncludedInDescription
        {
            get => _isIncludedInDescription;
            set
            {
                // Assigning the same value returns early, so subscribers never get a duplicate
                // notice.
                if (_isIncludedInDescription == value)
                    return;

                _isIncludedInDescription = value;

                // No PropertyChanged is raised for this flag, so anything that must react has to
                // subscribe to this event.
                IsIncludedInDescriptionChanged?.Invoke(ParameterId, value);
            }
        }

        /// <summary>
        /// Set from the source's Unit by the two option-based constructors and left null by the
        /// definition-based one.
        /// </summary>
        public string OptionUnit { get; set; }

        /// <summary>
        /// Введенное пользователем текстовое значение (если параметр IsUserEntering)
        /// </summary>
        public string UserInputRaw { get; set; }

        /// <summary>
        /// Введенное пользователем числовое значение (если параметр IsUserEntering)
        /// </summary>
        public int? UserInputNumeric { get; set; }
    }
}
