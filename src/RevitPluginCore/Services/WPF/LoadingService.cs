/*
 * Holds a loading flag and raises LoadingChanged with the new value on every set, even when the
 * value is unchanged.
 */
using System;
using RevitPluginCore.Services.WPF.Interfaces;

namespace RevitPluginCore.Services.WPF;

internal class LoadingService : ILoadingService
{
    private bool _isLoading;

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            LoadingChanged?.Invoke(value);
        }
    }

    public event Action<bool>? LoadingChanged;
}
