/*
 * Moves focus between the add-in's registered WPF window and the process's main window. The WPF
 * window is activated through its own dispatcher, while the other window is brought up with Win32
 * calls. ToggleFocus checks whether the add-in window is in the foreground and switches to the
 * other one. Until RegisterMainWindow runs, ActivateMainWindow does nothing.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using RevitPluginCore.Services.WPF.Interfaces;

namespace RevitPluginCore.Services.WPF;

internal class WindowFocusService : IWindowFocusService
{
    /// <summary>
    /// Win32 ShowWindow commands: 9 restores a minimized window, and 5 shows it at its current size
    /// and position.
    /// </summary>
    private const int SW_RESTORE = 9;
    private const int SW_SHOW = 5;

    private Window? _mainWindow;
    private IntPtr _mainWindowHandle;


    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    public void RegisterMainWindow(Window window)
    {
        _mainWindow = window;
        // The add-in window's own handle; it is zero if the window has not been shown yet.
        _mainWindowHandle = new WindowInteropHelper(window).Handle;
    }

    public void ActivateMainWindow()
    {
        // Invoke runs synchronously on the window's UI thread and is skipped once that dispatcher
        // is shutting down; hidden or unloaded windows are left alone.
        if (_mainWindow?.Dispatcher is { HasShutdownStarted: false })
        {
            _mainWindow.Dispatcher.Invoke(() =>
            {
                if (_mainWindow.IsLoaded && _mainWindow.IsVisible)
                {
                    _mainWindow.Activate();
                }
            });
        }
    }

    public void ActivateRevitWindow()
    {
        IntPtr revitHandle = Process.GetCurrentProcess().MainWindowHandle;
        if (revitHandle != IntPtr.Zero && revitHandle != _mainWindowHandle)
        {
            BringToFront(revitHandle);
        }
    }

    public void ToggleFocus()
    {
        IntPtr currentForeground = GetForegroundWindow();
        IntPtr revitHandle = Process.GetCurrentProcess().MainWindowHandle;

        // Compares against the handle captured at registration; whenever the add-in window is not
        // in front, focus goes to it instead.
        if (currentForeground == _mainWindowHandle)
        {
            if (revitHandle != IntPtr.Zero && revitHandle != _mainWindowHandle)
                BringToFront(revitHandle);
        }
        else
        {
            ActivateMainWindow();
        }
    }

    private static void BringToFront(IntPtr hWnd)
    {
        if (hWnd == IntPtr.Zero) return;

        if (IsIconic(hWnd))
            ShowWindow(hWnd, SW_RESTORE);
        else
            ShowWindow(hWnd, SW_SHOW);

        SetForegroundWindow(hWnd);
    }
}
