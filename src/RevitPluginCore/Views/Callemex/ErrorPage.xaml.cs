using System.Windows.Controls;

namespace RevitPluginCore.Views.Callemex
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
    }
}
