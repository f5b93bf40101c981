using System.Windows;
using System.Windows.Controls;

namespace SelneTra.View
{
    /// <summary>
    /// Interaction logic for DefaultView.xaml
    /// </summary>
    public partial class DefaultView : UserControl
    {
        public DefaultView()
        {
            InitializeComponent();
        }
    }
}
