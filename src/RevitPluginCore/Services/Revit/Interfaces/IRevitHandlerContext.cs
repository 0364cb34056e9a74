/*
 * Holds a Revit ExternalEvent together with a LoadSymbolsEventHandler, both settable.
 */
using Autodesk.Revit.UI;

namespace RevitPluginCore.Services.Revit.Interfaces
{
    public interface IRevitHandlerContext
    {
        ExternalEvent ExternalEvent { get; set; }
        LoadSymbolsEventHandler Handler { get; set; }
    }
}
