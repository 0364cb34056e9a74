/*
 * Code-behind for the error page that handles hyperlink clicks by opening the link outside the
 * application.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace RevitPluginCore.Views.Symerel
{
    /// <summary>
    /// Логика взаимодействия для ErrorPage.xaml
    /// </summary>
    internal partial class ErrorPage : Page
    {
        public ErrorPage()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The absolute URI is passed to the system shell. e.Handled is set only after a
                // successful start, which keeps the page from following the link itself. A failure
                // shows a message box with the exception text.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true
                });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Не удалось открыть ссылку: {ex.Message}");
            }
        }
    }
}
