/*
 * Code-behind for a user control that exposes two bool dependency properties, ShowMappingControls
 * and ShowUserManualButton, which a host can set or bind to show or hide parts of the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace RevitPluginCore.Views.Callemex
{
    /// <summary>
    /// Логика взаимодействия для MainUserControl.xaml
    /// </summary>
    internal partial class MainUserControl : UserControl
    {
        public MainUserControl()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Both properties default to true, so the parts they control are shown unless the host
        /// sets false. XAML and bindings call GetValue and SetValue directly, so logic added to the
        /// CLR wrappers would be skipped. The registered name string must match the wrapper's name.
        /// </summary>
        public static readonly DependencyProperty ShowMappingControlsProperty = 
        DependencyProperty.Register("ShowMappingControls", 
                                        typeof(bool), 
                                        typeof(MainUserControl),
                                        new PropertyMetadata(true));

        public bool ShowMappingControls
        {
            get { return (bool)GetValue(ShowMappingControlsProperty); }
            set { SetValue(ShowMappingControlsProperty, value); }
        }

        public static readonly DependencyProperty ShowUserManualButtonProperty = 
            DependencyProperty.Register("ShowUserManualButton", 
                                            typeof(bool), 
                                            typeof(MainUserControl), 
                                            new PropertyMetadata(true));

        public bool ShowUserManualButton
        {
            get { return (bool)GetValue(ShowUserManualButtonProperty); }
            set { SetValue(ShowUserManualButtonProperty, value); }
        }
    }
}
