/*
 * Backs the main window shell. It mirrors the loading service into IsLoading, forwards back and
 * close to the navigation service, and shows the active project path whenever the project watcher
 * reports a state change. Opening the support page goes through the system shell, and the user
 * manual download goes through the HTTP provider.
 */
using EquipmentSelection.Symerel.Services.Revit;
using RevitPluginCore.Commands;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Enums;
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.Revit.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using Serilog.Events;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace EquipmentSelection.Symerel.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ILogService _logger;
        private readonly IProjectWatcher _projectWatcher;
        private readonly IHttpProvider _httpProvider;

        public ICommand GoBackCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand DownloadUserManualCommand { get; }

        public ICommand OpenSupportLinkCommand { get; }

        private string activeDocumentName;
        public string ActiveDocumentName
        {
            get => activeDocumentName;
            set => SetProperty(ref activeDocumentName, value);
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            // Raises a change on every set, even when the value is unchanged, unlike the
            // properties that use SetProperty.
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
        /// <summary>
        /// Read from the navigation service and never raised on its own, so bindings update only
        /// after RaisePropertyChangedForCanGoBack is called.
        /// </summary>
        public bool CanGoBack => _navigationService.CanGoBack;

        public MainViewModel(ILoadingService loadingService,
                             INavigationService navigationService,
                             ILogService logger,
                             IProjectWatcher projectWatcher,
                             IHttpProvider httpProvider)
        {
            _navigationService = navigationService;
            _projectWatcher = projectWatcher;
            _httpProvider = httpProvider;
            _logger = logger;

            // The handler is subscribed and the current value is then copied once, so the initial
            // state shows even if no change event follows.
            loadingService.LoadingChanged += (isLoading) => IsLoading = isLoading;
            IsLoading = loadingService.IsLoading;

            GoBackCommand = new RelayCommand(OnGoBack);
            CloseCommand = new RelayCommand(OnClose);
            OpenSupportLinkCommand = new RelayCommand(OnOpenSupportLink);
            DownloadUserManualCommand = new RelayCommand(OnDownloadUserManual);

            // ActiveDocumentName stays null until the first StateChanged event.
            _projectWatcher.StateChanged += ProjectWatcherStateChanged;
        }

        private void ProjectWatcherStateChanged(ProjectState state)
        {
            // Shows the path of the active or selected document, or a fallback caption when there
            // is no document or its PathName is null.
            ActiveDocumentName = "Активный проект" + (_projectWatcher.GetActiveOrSelectedDocument()?.PathName is string path ? ": " + path : " не определён...");
        }
        private void OnOpenSupportLink()
        {
            try
            {
                var url = "https://support.example/";
                // UseShellExecute must be true for a URL to open in the default browser, because
                // .NET Core defaults it to false. Failures are logged and shown in an error
                // dialog.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                _logger.Write(ex, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Error, "Не удалось открыть ссылку.");
            }
        }

        private void OnClose() => _navigationService.Close();

        private void OnGoBack() => _navigationService.GoBack();

        public void RaisePropertyChangedForCanGoBack()
        {
            OnPropertyChanged(nameof(CanGoBack));
        }

        private void OnDownloadUserManual()
        {
            _httpProvider.DownloadUserManual();
        }
    }
}
