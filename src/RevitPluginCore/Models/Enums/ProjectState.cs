namespace RevitPluginCore.Models.Enums
{
    /// <summary>
    /// Состояние проекта, наблюдаемое ProjectWatcher
    /// </summary>
    public enum ProjectState
    {
        /// <summary>Нет открытых документов</summary>
        NoDocuments,

        /// <summary>Есть один открытый документ</summary>
        SingleDocument,

        /// <summary>Есть несколько открытых документов</summary>
        MultipleDocuments,

        /// <summary>Активный документ был закрыт</summary>
        ActiveDocumentClosed
    }
}
