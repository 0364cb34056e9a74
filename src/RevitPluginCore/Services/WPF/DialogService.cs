using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Infrastructure.Converters;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Services.WPF.Interfaces;
using RevitPluginCore.ViewModels;

namespace RevitPluginCore.Services.WPF;

internal class DialogService : IDialogService
{
    public DialogService(IAddonConfig addonConfig)
    {
        _addonConfig = addonConfig;
    }

    public FamilyDto? ShowFamilyPicker(List<FamilyDto> families, List<CompleteSymbolBuild> symbols)
    {
        var viewModel = new FamilyPickerWindowViewModel(families, symbols, _addonConfig);
        Window? window = null;
        // Only the "Symerel" and "Callemex" owners get a window; any other value leaves it null, so
        // no dialog opens and the method returns null.
        if (_addonConfig.ClientOwner == "Symerel") window = new Views.Symerel.FamilyPickerWindow { DataContext = viewModel };
        if (_addonConfig.ClientOwner == "Callemex") window = new Views.Callemex.FamilyPickerWindow { DataContext = viewModel };

        viewModel.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(viewModel.DialogResult) && window != null) window.DialogResult = viewModel.DialogResult; };

        var isConfirmedDialog = window?.ShowDialog();
        // ShowDialog returns a nullable bool, so a null window or a plain close both yield null;
        // the view model must also report confirmation before a family is returned.
        return isConfirmedDialog == true && viewModel.WasConfirmed ? viewModel.SelectedFamily : null;
    }

    public void ShowCompleteSymbolBuildDetails(CompleteSymbolBuild build)
    {
        // ListCollectionView takes the parameter list itself for grouping and custom sorting.
        var cvs = new ListCollectionView(build.Parameters);

        cvs.GroupDescriptions.Add(new ClassificatorGroupDescription());
        cvs.CustomSort = new SortComparerByClassificator();

        // The details window always uses the Callemex view, whatever the configured owner.
        var window = new Views.Callemex.CompleteSymbolBuildDetailsWindow(cvs);
        window.ShowDialog();
    }

    private readonly IAddonConfig _addonConfig;
}
