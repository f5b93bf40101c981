using System.Windows;
using System.Windows.Controls;

namespace SelneTra.PartialView.Outputs
{
    /// <summary>
    /// Interaction logic for White.xaml
    /// </summary>
    public partial class White : UserControl
    {
        /// <summary>
        /// This view is shown for White devices. DefaultViewModel keeps one instance and reuses it
        /// for every White device.
        /// </summary>
        public White()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The name "IsSensor" must match the CLR property for bindings to resolve. The default of
        /// false means the device's own output.
        /// </summary>
        public static readonly DependencyProperty isSensor = DependencyProperty.Register("IsSensor", typeof(bool), typeof(White), new PropertyMetadata(false));

        /// <summary>
        /// True when this view edits a sensor's output instead of the device's own output
        /// </summary>
        public bool IsSensor
        {
            get { return (bool)this.GetValue(isSensor); }
            set { this.SetValue(isSensor, value); }
        }
    }
}
