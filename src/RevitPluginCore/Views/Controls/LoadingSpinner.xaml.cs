/*
 * Code-behind for a spinner control with two styling dependency properties, RingColor and
 * StrokeThickness, that its XAML can bind to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RevitPluginCore.Views.Controls
{
    internal partial class LoadingSpinner : UserControl
    {
        public LoadingSpinner()
        {
            InitializeComponent();
        }
        #region Регистрация DependencyProperty
        
        /// <summary>
        /// When no value is set, every spinner uses the same default brush, built from RGB 0, 122,
        /// 204 at full opacity.
        /// </summary>
        public static readonly DependencyProperty RingColorProperty = DependencyProperty.Register(
            name: nameof(RingColor),
            propertyType: typeof(Brush),
            ownerType: typeof(LoadingSpinner),
            typeMetadata: new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 122, 204))));
        
        public Brush RingColor
        {
            get { return (Brush)GetValue(RingColorProperty); }
            set { SetValue(RingColorProperty, value); }
        }
        
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            name: nameof(StrokeThickness),
            propertyType: typeof(double),
            ownerType: typeof(LoadingSpinner),
            typeMetadata: new PropertyMetadata(4.0));

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        #endregion
    }
}
