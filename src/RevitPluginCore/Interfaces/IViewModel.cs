namespace RevitPluginCore.Interfaces
{
    /// <summary>
    /// Признак модели представления, к которой может перейти навигация
    /// </summary>
    public interface IViewModel
    {
    }
}
