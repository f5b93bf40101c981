using System.Windows.Controls;

namespace SelneTra.PartialView.Outputs
{
    /// <summary>
    /// Interaction logic for ProximitySensor.xaml
    /// </summary>
    public partial class ProximitySensor : UserControl
    {
        /// <summary>
        /// This view is shown when the selected device is a proximity sensor.
        /// </summary>
        public ProximitySensor()
        {
            InitializeComponent();
        }
    }
}
