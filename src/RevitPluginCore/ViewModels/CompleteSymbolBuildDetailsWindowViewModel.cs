/*
 * Builds a grouped, custom-sorted view over a build's parameters for the details window to bind
 * to. The constructor wraps build.Parameters in a ListCollectionView, adds a
 * ClassificatorGroupDescription, and sets a SortComparerByClassificator as CustomSort. It then
 * publishes the view through GroupedParameterOptions, whose setter raises a change notification
 * every time it is assigned.
 */
using System.Windows.Data;
using RevitPluginCore.Infrastructure.Converters;
using RevitPluginCore.Models;

namespace RevitPluginCore.ViewModels
{
    internal class CompleteSymbolBuildDetailsWindowViewModel : BaseViewModel
    {
        private ListCollectionView _groupedParameterOptions;

        public ListCollectionView GroupedParameterOptions
        {
            get => _groupedParameterOptions;
            set
            {
                _groupedParameterOptions = value;
                OnPropertyChanged(nameof(GroupedParameterOptions));
            }
        }

        public CompleteSymbolBuildDetailsWindowViewModel(CompleteSymbolBuild build)
        {

            ListCollectionView groupedParameterOptions = new ListCollectionView(build.Parameters);
            groupedParameterOptions.GroupDescriptions.Add(new ClassificatorGroupDescription());
            groupedParameterOptions.CustomSort = new SortComparerByClassificator();

            GroupedParameterOptions = groupedParameterOptions;
        }
    }
}
