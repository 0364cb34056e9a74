/*
 * Code-behind for the equipment symbols page, which loads its XAML and opens hyperlinks from the
 * page outside the application.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace EquipmentSelection.Symerel.Views
{
    /// <summary>
    /// Логика взаимодействия для EquipmentSymbolsPage.xaml
    /// </summary>
    public partial class EquipmentSymbolsPage : Page
    {
        public EquipmentSymbolsPage()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute passes the absolute URI to the shell, so the system's default
                // handler opens it.
                Process.Start(new ProcessStartInfo
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true
                });
                // The event is marked handled only after a successful start. On failure, the
                // exception message is shown in a message box instead.
                e.Handled = true;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Не удалось открыть ссылку: " + ex.Message);
            }
        }
    }
}
