using System.Windows.Controls;

namespace SelneTra.PartialView.Outputs
{
    /// <summary>
    /// Interaction logic for RGBW.xaml
    /// </summary>
    public partial class RGBW : UserControl
    {
        public RGBW()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when this view edits a sensor's output instead of the device's own output
        /// </summary>
        public bool IsSensor { get; set; }
    }
}
