/*
 * Visibility rules for empty values, with explicit values 0, 1 and 2.
 */
namespace RevitPluginCore.Models.Enums
{
    internal enum EmptyVisibilityMode
    {
        HideWhenEmpty = 0,
        ShowWhenEmpty = 1,
        Invert = 2
    }
}
