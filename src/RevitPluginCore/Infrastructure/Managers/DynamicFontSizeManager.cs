using System;
using System.Windows;

namespace RevitPluginCore.Infrastructure.Managers
{
    /// <summary>
    /// Scales a window's font size with the window's size.
    /// </summary>
    public static class DynamicFontSizeManager
    {
        /// <summary>
        /// Window size at which the font keeps its initial size.
        /// </summary>
        private const double BaseWidth = 1200;
        private const double BaseHeight = 700;

        public static void AttachToWindow(Window window)
        {
            double baseFontSize = window.FontSize;
            window.SizeChanged += (s, e) =>
            {
                if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
                    window.FontSize = baseFontSize * Math.Min(e.NewSize.Width / BaseWidth, e.NewSize.Height / BaseHeight);
            };
        }
    }
}
