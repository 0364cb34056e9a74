/*
 * Holds one component's category id, own id, name, description and a WPF image source, so a view
 * can display it.
 */
using System.Windows.Media;

namespace EquipmentSelection.Symerel.Models
{
    public class ComponentItem
    {
        public int CategoryId { get; set; }
        public int ComponentId { get; set; }
        public string ComponentName { get; set; } = string.Empty;
        public string ComponentDescription { get; set; } = string.Empty;
        public ImageSource Image { get; set; }
    }
}
