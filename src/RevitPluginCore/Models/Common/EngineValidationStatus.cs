namespace RevitPluginCore.Models.Common
{
    /// <summary>
    /// InsufficientData is declared first, so default(EngineValidationStatus) means insufficient
    /// data, not Valid.
    /// </summary>
    public enum EngineValidationStatus
    {
        /// <summary> 
        /// Те параметры, на которые у нас есть правила, мы заполнили. Других нет. Мы не можем оценить насколько хорошо подходит двигатель
        /// </summary> 
        InsufficientData,
        Valid,
        Invalid
    }
}
