using System;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Enums;

namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Параметр каталога и данные его ведения в проекте Revit
    /// </summary>
    public class ParameterDto : BaseModel
    {
        public int ParameterId { get; set; }
        public string ParameterName { get; set; }
        public string ParameterAlias { get; set; }

        /// <summary>
        /// Классификатор (префикс имени параметра в семействе) и его отображаемое имя для группировки
        /// </summary>
        public string Classificator { get; set; }
        public string ClassificatorDisplayName { get; set; }
        public bool UseClassificator { get; set; }

        public string BuiltInParameterGroup { get; set; }
        public string ParameterType { get; set; }
        public string DisplayUnitType { get; set; }

        /// <summary>
        /// Строковые идентификаторы ForgeTypeId группы, типа данных и единиц
        /// </summary>
        public string GroupTypeId { get; set; }
        public string SpecTypeId { get; set; }
        public string UnitTypeId { get; set; }

        /// <summary>
        /// GUID параметра в ФОП (null — параметр не общий)
        /// </summary>
        public Guid? FOPGuid { get; set; }
        public bool IsInstance { get; set; }

        /// <summary>
        /// Параметр выбирается фильтром
        /// </summary>
        public bool IsFilter { get; set; }
        public bool IsPriority { get; set; }
        public int Priority { get; set; }

        /// <summary>
        /// Связь параметра, заполняемого плагином
        /// </summary>
        public ParamRelation Relation { get; set; }
    }
}
