using System.Windows;
using System.Windows.Controls;

namespace SelneTra.PartialView.Outputs
{
    /// <summary>
    /// Interaction logic for WhiteTuneable.xaml
    /// </summary>
    public partial class WhiteTuneable : UserControl
    {
        /// <summary>
        /// This is an output settings view. Unless a host sets IsSensor, it edits the device's own
        /// output.
        /// </summary>
        public WhiteTuneable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The name "IsSensor" must match the CLR property for bindings to resolve. The default of
        /// false means the device's own output.
        /// </summary>
        public static readonly DependencyProperty isSensor = DependencyProperty.Register("IsSensor", typeof(bool), typeof(WhiteTuneable), new PropertyMetadata(false));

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
