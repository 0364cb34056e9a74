/*
 * Backs the error page. It receives an ErrorModel through IDataReceiver, exposes it as Error, and
 * offers a command that returns to the previous page through the navigation service.
 */
using RevitPluginCore.Commands;
using RevitPluginCore.Interfaces;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Services.WPF.Interfaces;
using System;
using System.Windows.Input;

namespace RevitPluginCore.ViewModels
{
    internal class ErrorPageViewModel : Models.BaseViewModel, IDataReceiver
    {
        private readonly INavigationService _navigationService;

        private ErrorModel _error;
        public ErrorModel Error
        {
            get => _error;
            set => SetProperty(ref _error, value);
        }
        public ICommand GoBackCommand => new RelayCommand(_ => _navigationService.GoBack());
        public ErrorPageViewModel(INavigationService navigationService, ILoadingService loadingService)
        {
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));

            // Turns the loading indicator off as soon as the error page's view model is created.
            loadingService.IsLoading = false;
        }
        public void ReceiveData(object data)
        {
            // Any other payload type is ignored and leaves Error unchanged.
            if (data is ErrorModel errorObj)
                Error = errorObj;
        }
    }
}
