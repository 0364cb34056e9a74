/*
 * View-model navigation hosted in the ContentControl given to Initialize, with back and forward
 * flags, optional data passed to NavigateTo, and Close.
 */
using RevitPluginCore.Interfaces;
using System.Windows.Controls;

namespace RevitPluginCore.Services.WPF.Interfaces
{
    public interface INavigationService
    {
        void Initialize(ContentControl mainContentControl);
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        void GoBack();
        void NavigateTo<TViewModel>(object data = null) where TViewModel : IViewModel;
        void Close();
    }
}
