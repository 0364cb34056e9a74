/*
 * Three ways an error can be handled: dialog, navigation, or logging.
 */
namespace RevitPluginCore.Models.Common
{
    public enum ErrorHandlingStrategy
    {
        ShowDialog,
        NavigateToError,
        LogOnly
    }
}
