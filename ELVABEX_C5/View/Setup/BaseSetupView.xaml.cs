using System.Windows.Controls;

namespace SelneTra.View.Setup
{
    /// <summary>
    /// Interaction logic for BaseSetupView.xaml
    /// </summary>
    public partial class BaseSetupView : UserControl
    {
        public BaseSetupView()
        {
            // Builds the element tree from the XAML; named elements stay null until this call.
            InitializeComponent();         
        }
    }
}
