/*
 * Drives page navigation inside one WPF Frame. NavigateTo builds a page through the injected
 * factory, resolves its view model from the service provider, optionally hands it data, and
 * navigates the frame. A stack of view-model types follows forward navigation and is used for
 * logging on GoBack. Initialize must run first, because GoBack and NavigateTo use the frame
 * without a null check. While either error page is shown, going back and navigating are both
 * blocked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RevitPluginCore.Infrastructure.Extensions;
using RevitPluginCore.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using RevitPluginCore.Views.Symerel;
using Microsoft.Extensions.DependencyInjection;

namespace RevitPluginCore.Services.WPF;

internal class NavigationService : INavigationService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogService _logger;
    private readonly Func<Type, object> _pageFactory;
    private ContentControl? _mainContentControl;
    private Frame? _frame;

    private readonly Stack<Type> _viewModelStack;

    public NavigationService(
        Func<Type, object> pageFactory,
        IServiceProvider serviceProvider
    )
    {
        _serviceProvider = serviceProvider;
        _logger = serviceProvider.GetRequiredService<ILogService>();

        _pageFactory = pageFactory;
        _viewModelStack = new Stack<Type>();
    }

    public bool CanGoBack => (_frame?.CanGoBack ?? false) && _frame!.Content is not ErrorPage && _frame.Content is not Views.Callemex.ErrorPage;
    public bool CanGoForward => _frame?.CanGoForward ?? false;

    public void Initialize(ContentControl mainContentControl)
    {
        _mainContentControl = mainContentControl;

        _frame = mainContentControl as Frame ??
                 throw new ArgumentException("ContentControl != Frame.", nameof(mainContentControl));
    }

    public void GoBack()
    {
        if (_frame!.CanGoBack)
        {
            // The bottom entry is never popped, so with one or no entries the frame still goes
            // back but nothing is logged.
            if (_viewModelStack.Count > 1)
            {
                var fromVm = _viewModelStack.Pop();
                var toVm = _viewModelStack.Peek();
                _logger.LogInfo($"GoBack from {fromVm.Name} to {toVm.Name}");
            }

            _frame.GoBack();
        }
    }


    public void NavigateTo<TViewModel>(object? data = null) where TViewModel : IViewModel
    {
        var view = _pageFactory(typeof(TViewModel));

        // Navigation is skipped silently when the factory returns something other than a
        // FrameworkElement, or when an error page is on screen.
        if (view is FrameworkElement page && _frame!.Content is not ErrorPage && _frame.Content is not Views.Callemex.ErrorPage)
        {
            var newViewModel = _serviceProvider.GetRequiredService<TViewModel>();

            // The data reaches the view model before the view model becomes the DataContext, so
            // bindings first see the received state.
            if (data != null && newViewModel is IDataReceiver receiver)
            {
                receiver.ReceiveData(data);
            }

            page.DataContext = newViewModel;
            _frame.Navigate(page);

            _viewModelStack.Push(typeof(TViewModel));
            _logger.LogInfo($"Navigate to {page.DataContext.GetType().Name}");
        }
    }

    public void Close()
    {
        var window = Window.GetWindow(_mainContentControl);
        _logger.LogInfo($"Closed {window?.GetType().Name}");
        window?.Close();
    }
}
