using System.Windows;
using System.Windows.Controls;

namespace SelneTra.View.Setup
{
    /// <summary>
    /// Interaction logic for DeviceSetupView.xaml
    /// </summary>
    public partial class DeviceSetupView : UserControl
    {
        public DeviceSetupView()
        {
            // Loads the markup-defined content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
