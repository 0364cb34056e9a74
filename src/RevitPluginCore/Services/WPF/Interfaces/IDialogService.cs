/*
 * Dialogs for picking a FamilyDto from families alongside built symbols, and for showing one
 * CompleteSymbolBuild's details.
 */
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;
using System.Collections.Generic;

namespace RevitPluginCore.Services.WPF.Interfaces
{
    internal interface IDialogService
    {
        FamilyDto ShowFamilyPicker(List<FamilyDto> families, List<CompleteSymbolBuild> symbols);
        void ShowCompleteSymbolBuildDetails(CompleteSymbolBuild build);
    }
}
