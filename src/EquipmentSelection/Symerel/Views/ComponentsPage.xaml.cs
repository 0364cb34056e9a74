/*
 * Code-behind for the components page that only loads its XAML.
 */
using System.Windows.Controls;

namespace EquipmentSelection.Symerel.Views
{
    public partial class ComponentsPage : Page
    {
        public ComponentsPage()
        {
            InitializeComponent();
        }
    }
}
