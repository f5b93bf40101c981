using System.Windows.Controls;

namespace SelneTra.PartialView.Outputs
{
    /// <summary>
    /// Interaction logic for QRSensor.xaml
    /// </summary>
    public partial class QRSensor : UserControl
    {
        /// <summary>
        /// This view is shown when the selected device is a QR sensor.
        /// </summary>
        public QRSensor()
        {
            InitializeComponent();
        }
    }
}
