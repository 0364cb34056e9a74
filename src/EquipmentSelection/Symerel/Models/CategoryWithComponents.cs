/*
 * Groups a category's id, name and priority with an observable collection of its component items,
 * so views can bind to them.
 */
using System.Collections.ObjectModel;

namespace EquipmentSelection.Symerel.Models
{
    public class CategoryWithComponents
    {
        public int CategoryId { get; set; }
        public string CategoryName { get; set; } = string.Empty;
        public int Priority { get; set; }
        public ObservableCollection<ComponentItem> Components { get; set; } = [];
    }
}
