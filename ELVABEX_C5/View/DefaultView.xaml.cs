using System.Windows;
using System.Windows.Controls;
using SelneTra.ViewModel;

namespace SelneTra.View
{
    /// <summary>
    /// Interaction logic for DefaultView.xaml
    /// </summary>
    public partial class DefaultView : UserControl
    {
        /// <summary>
        /// The grid's selection is forwarded as event args, because the view model reads
        /// SelectedItems from the DataGrid that raised it.
        /// </summary>
        public DefaultView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the grid's selection to the view model
        /// </summary>
        private void DeviceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as DefaultViewModel)?.DeviceSelectionChanged.Execute(e);
        }
    }
}
