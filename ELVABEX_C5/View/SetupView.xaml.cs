using System.Windows.Controls;

namespace SelneTra.View
{
    /// <summary>
    /// Interaction logic for SetupView.xaml
    /// </summary>
    public partial class SetupView : UserControl
    {
        public SetupView()
        {
            // Builds the element tree from the XAML; named elements stay null until this call.
            InitializeComponent();
        }
    }
}
