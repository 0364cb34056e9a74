/*
 * Prepares the data for a family selection dialog: a list of families with the first one
 * preselected, a read-only list of symbol labels, and a confirm command. Confirming only sets
 * WasConfirmed and DialogResult to true. Nothing here sets them on cancel, so WasConfirmed stays
 * false unless the command ran.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RevitPluginCore.Commands;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;

namespace RevitPluginCore.ViewModels
{
    internal class FamilyPickerWindowViewModel : BaseViewModel
    {
        private readonly List<FamilyDto> _families;
        private readonly List<CompleteSymbolBuild> _symbols;
        private bool? _dialogResult;
        #region Properties
        public ObservableCollection<FamilyDto> Families { get; }

        /// <summary>
        /// OnConfirm sets this to true and announces it through PropertyChanged, so the view can
        /// react.
        /// </summary>
        public bool? DialogResult
        {
            get => _dialogResult;
            set
            {
                _dialogResult = value;
                OnPropertyChanged(nameof(DialogResult));
            }
        }
        public ObservableCollection<string> SymbolNames { get; }
        private FamilyDto _selectedFamily;
        public FamilyDto SelectedFamily
        {
            get => _selectedFamily;
            set
            {
                _selectedFamily = value;
                OnPropertyChanged(nameof(SelectedFamily));
            }
        }

        
        public ICommand ConfirmCommand { get; }

        public FamilyPickerWindowViewModel(List<FamilyDto> families,
            List<CompleteSymbolBuild> symbols,
            IAddonConfig addonConfig)
        {
            // Both lists are required. Families copies the given list, so later changes to that
            // list do not reach the view.
            _families = families ?? throw new ArgumentNullException(nameof(families));
            _symbols = symbols ?? throw new ArgumentNullException(nameof(symbols));

            Families = new ObservableCollection<FamilyDto>(_families);
            // Each label uses Mark when it is not null and the symbol's ToString otherwise,
            // prefixed with a bullet. For example, Mark "A-1" gives "• A-1".
            SymbolNames = new ObservableCollection<string>(_symbols.Select(s => $"• {s.Mark ?? s.ToString()}"));

            if (Families.Count > 0) SelectedFamily = Families[0];

            ConfirmCommand = new RelayCommand(OnConfirm, _ => true);
        }

        public bool WasConfirmed { get; private set; }

        private void OnConfirm(object obj)
        {
            WasConfirmed = true;
            DialogResult = true;
        }

        #endregion

    }
}
