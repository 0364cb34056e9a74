/*
 * Holds a grouped parameter view supplied from outside, a check box visibility value, and a
 * command that opens links through the system shell.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using RevitPluginCore.Commands;
using RevitPluginCore.Models;

namespace RevitPluginCore.ViewModels
{
    internal class CompleteSymbolBuildViewModel : BaseViewModel
    {
        private System.ComponentModel.ICollectionView _groupedParameterOptions;
        private Visibility _checkBoxVisibility;
        private ICommand? _openLinkCommand;

        public System.ComponentModel.ICollectionView GroupedParameterOptions
        {
            get => _groupedParameterOptions;
            set => SetProperty(ref _groupedParameterOptions, value);
        }

        public Visibility CheckBoxVisibility
        {
            get => _checkBoxVisibility;
            set => SetProperty(ref _checkBoxVisibility, value);
        }

        /// <summary>
        /// The command is created on the first read and reused afterwards, so every binding sees
        /// the same instance.
        /// </summary>
        public ICommand OpenLinkCommand => _openLinkCommand ??= new RelayCommand(OpenLink);

        private void OpenLink(object parameter)
        {
            // Only a non-empty string is acted on. UseShellExecute lets the operating system
            // choose the handler for the URL, and any exception from starting it is caught and
            // dropped.
            if (parameter is string url && !string.IsNullOrEmpty(url))
            {
                try
                {
                    var psi = new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }
                catch (Exception)
                {
                }
            }
        }

        public void SetData(ICollectionView groupedData)
        {
            GroupedParameterOptions = groupedData;
        }

        /// <summary>
        /// GroupedParameterOptions stays null until SetData is called, and CheckBoxVisibility
        /// starts at Visible, the enum's zero value.
        /// </summary>
        public CompleteSymbolBuildViewModel()
        {
        }
    }
}
