/*
 * Code-behind for the family picker window. It only loads the XAML and sets no DataContext here.
 */
using System.Windows;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.ViewModels;

namespace RevitPluginCore.Views.Symerel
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
