using System.Windows;
using System.Windows.Data;
using RevitPluginCore.ViewModels;

namespace RevitPluginCore.Views.Callemex
{
    /// <summary>
    /// Логика взаимодействия для CompleteSymbolBuildDetailsWindow.xaml
    /// </summary>
    internal partial class CompleteSymbolBuildDetailsWindow : Window
    {
        /// <summary>
        /// Receives the parameters already grouped by classificator and shows them through the view model.
        /// </summary>
        public CompleteSymbolBuildDetailsWindow(ListCollectionView groupedParameterOptions)
        {
            InitializeComponent();
            var viewModel = new CompleteSymbolBuildViewModel();
            viewModel.SetData(groupedParameterOptions);
            DataContext = viewModel;
        }
    }
}
