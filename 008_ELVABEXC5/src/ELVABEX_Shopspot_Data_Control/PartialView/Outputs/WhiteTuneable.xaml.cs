using System.Windows.Controls;

namespace SelneTra.PartialView.Outputs
{
    /// <summary>
    /// Interaction logic for WhiteTuneable.xaml
    /// </summary>
    public partial class WhiteTuneable : UserControl
    {
        public WhiteTuneable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when this view edits a sensor's output instead of the device's own output
        /// </summary>
        public bool IsSensor { get; set; }
    }
}
