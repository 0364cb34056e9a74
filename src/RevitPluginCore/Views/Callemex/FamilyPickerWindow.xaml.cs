using System.Windows;

namespace RevitPluginCore.Views.Callemex
{
    /// <summary>
    /// Логика взаимодействия для FamilyPickerWindow.xaml
    /// </summary>
    internal partial class FamilyPickerWindow : Window
    {
        public FamilyPickerWindow()
        {
            InitializeComponent();
        }
    }
}
