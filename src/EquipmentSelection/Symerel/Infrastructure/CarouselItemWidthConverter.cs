using System;
using System.Globalization;
using System.Windows.Data;

namespace EquipmentSelection.Symerel.Infrastructure
{
    /// <summary>
    /// Gives a carousel item the width CarouselScrollBehavior scrolls by: the viewer's width
    /// divided by the visible count, less the 10-unit gap (at least 100), less the item's own
    /// 5-unit margins on each side.
    /// </summary>
    public class CarouselItemWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double width = values[0] is double w ? w : 0;
            int visibleCount = values[1] is int c && c > 0 ? c : 3;
            return Math.Max(100, width / visibleCount - 10) - 10;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
