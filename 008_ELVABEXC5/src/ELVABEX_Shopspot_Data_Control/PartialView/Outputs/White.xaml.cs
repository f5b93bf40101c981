using System.Windows.Controls;

namespace SelneTra.PartialView.Outputs
{
    /// <summary>
    /// Interaction logic for White.xaml
    /// </summary>
    public partial class White : UserControl
    {
        public White()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when this view edits a sensor's output instead of the device's own output
        /// </summary>
        public bool IsSensor { get; set; }
    }
}
