using System.Windows;

namespace RevitPluginCore.Services.WPF.Interfaces
{
    /// <summary>
    /// Сервис для управления фокусом окон приложения
    /// </summary>
    internal interface IWindowFocusService
    {
        /// <summary>
        /// Переключить фокус на главное окно плагина
        /// </summary>
        void ActivateMainWindow();

        /// <summary>
        /// Переключить фокус на окно Revit
        /// </summary>
        void ActivateRevitWindow();

        /// <summary>
        /// Переключить фокус на другое окно (автоопределение)
        /// </summary>
        void ToggleFocus();

        /// <summary>
        /// Зарегистрировать главное окно плагина
        /// </summary>
        void RegisterMainWindow(Window window);
    }
}
