/*
 * Code-behind for the main window. It sizes and centres the window on the screen under the mouse
 * cursor when the window loads, using 85% of the working area's width and 65% of its height,
 * converted from device pixels to DPI-independent units. It also attaches dynamic font sizing.
 * When the data context becomes a MainViewModel, it links frame navigation to that view model's
 * back-navigation state.
 */
using EquipmentSelection.Symerel.ViewModels;
using RevitPluginCore.Infrastructure.Managers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace EquipmentSelection.Symerel.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DynamicFontSizeManager.AttachToWindow(this);
            Loaded += OnWindowLoaded;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var cursorPos = System.Windows.Forms.Cursor.Position;
            // The window goes on the monitor that holds the cursor, not always on the primary
            // screen.
            var screen = Screen.FromPoint(cursorPos);
            var workingArea = screen.WorkingArea;

            // Проверка на некорректный размер экрана
            if (workingArea.Width <= 0 || workingArea.Height <= 0)
                workingArea = Screen.PrimaryScreen.WorkingArea;

            var source = PresentationSource.FromVisual(this);
            // M11 is the horizontal device scale, and it is also used for the height. At 150%
            // scaling it is 1.5, so a 1920 by 1040 pixel working area becomes 1280 by about 693.3
            // units.
            var dpiScale = source?.CompositionTarget.TransformToDevice.M11 ?? 1.0;

            // Without a presentation source the scale is unknown, so the handler is queued again
            // at Loaded priority and these values are discarded.
            if (source == null)
            {
                // Повторить вызов позже, когда Visual будет готов
                Dispatcher.BeginInvoke(new System.Action(() => OnWindowLoaded(sender, e)), System.Windows.Threading.DispatcherPriority.Loaded);
                return;
            }

            double screenWidth = workingArea.Width / dpiScale;
            double screenHeight = workingArea.Height / dpiScale;

            // 85% от ширины, 65% от высоты
            double windowWidth = screenWidth * 0.85;
            double windowHeight = screenHeight * 0.65;

            Width = windowWidth;
            Height = windowHeight;

            double screenLeft = workingArea.Left / dpiScale;
            double screenTop = workingArea.Top / dpiScale;

            // Центрирование
            Left = screenLeft + (screenWidth - windowWidth) / 2;
            Top = screenTop + (screenHeight - windowHeight) / 2;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is MainViewModel mainVM)
            {
                // After every navigation of the content frame, the view model is asked to raise
                // its change notification for the back-navigation state.
                MainContentControl.Navigated += (s, ev) =>
                {
                    mainVM.RaisePropertyChangedForCanGoBack();
                };
            }
        }
    }
}
