using Autodesk.Revit.UI;
using RevitPluginCore.Services.Revit.Interfaces;

namespace RevitPluginCore.Services.Revit
{
    /// <summary>
    /// Хранит внешнее событие и его обработчик, созданные в контексте Revit API.
    /// </summary>
    internal class RevitHandlerContext : IRevitHandlerContext
    {
        public ExternalEvent ExternalEvent { get; set; }
        public LoadSymbolsEventHandler Handler { get; set; }
    }
}
