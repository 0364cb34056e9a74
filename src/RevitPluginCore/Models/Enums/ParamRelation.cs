namespace RevitPluginCore.Models.Enums
{
    /// <summary>
    /// Типы связей параметра, заполняемых плагином.
    /// </summary>
    public enum ParamRelation
    {
        /// <summary>Без привязки к параметрам семейства</summary>
        None = 0,

        /// <summary>Материал (в параметр Марка используется формат _materialName_)</summary>
        ForMark = 1,

        /// <summary>Описание(Точный состав)</summary>
        ForDescription = 2,

        /// <summary>Связь с параметром семейства "Компонент"</summary>
        ForComponent = 3,

        /// <summary>Связь с параметром семейства "Компонент_ТИП"</summary>
        ForComponentType = 4,

        /// <summary>Включается в параметр IFC Экспортировать как(IfcExportAs)</summary>
        ForIfcExportAs = 5,

        /// <summary>Включается в параметр IFC Экспортировать как тип(IfcExportType)</summary>
        ForIfcExportType = 6,

        /// <summary>Идентификатор оборудования</summary>
        ForEquipmentId = 7
    }
}
