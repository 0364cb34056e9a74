using System.Windows.Controls;

namespace RevitPluginCore.Views.Callemex
{
    /// <summary>
    /// Логика взаимодействия для MapperSettingsPage.xaml
    /// </summary>
    internal partial class MapperSettingsPage : Page
    {
        /// <summary>
        /// The page gets its data from its DataContext; this code-behind only builds the XAML tree.
        /// </summary>
        public MapperSettingsPage()
        {
            InitializeComponent();
        }
    }
}
