using System.Windows;

namespace RevitPluginCore.Infrastructure.Managers
{
    /// <summary>
    /// Keeps the add-in's one main window while it is open.
    /// </summary>
    public class WindowManager
    {
        private Window _window;

        /// <summary>
        /// The open main window, or null once it has closed.
        /// </summary>
        public Window GetWindow() => _window;

        public void SetWindow(Window window)
        {
            _window = window;
            window.Closed += (s, e) =>
            {
                if (_window == window)
                    _window = null;
            };
        }
    }
}
