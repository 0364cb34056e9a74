/*
 * Loads families for an equipment id from built symbols; returns ResultsOfLoading directly, not a
 * Task.
 */
using RevitPluginCore.Models;
using System.Collections.Generic;

namespace RevitPluginCore.Services.Revit.Interfaces
{
    public interface IRevitDataLoadingService
    {
        ResultsOfLoading LoadAndModifyFamilyAsync(
            int equipmentId,
            List<CompleteSymbolBuild> symbolList);
    }
}
