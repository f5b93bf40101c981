using System.Windows;
using System.Windows.Controls;
using Model;
using GalaSoft.MvvmLight.Messaging;
using SelneTra.ViewModel.Setup;

namespace SelneTra.View.Setup
{
    /// <summary>
    /// Interaction logic for OutputSetupView.xaml
    /// </summary>
    public partial class OutputSetupView : UserControl
    {

        /// <summary>
        /// Both selection handlers forward to OutputSetupViewModel commands. When the DataContext
        /// is some other type, the null-conditional call makes them no-ops.
        /// </summary>
        public OutputSetupView()
        {
            this.InitializeComponent();
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.GenericMessage<Messages>>(this, m =>
            {
            });
        }

        /// <summary>
        /// Hands the device list's selection to the view model
        /// </summary>
        private void ItemsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as OutputSetupViewModel)?.DeviceSelectionChanged.Execute(e);
        }

        /// <summary>
        /// Hands the sensor's device selection to the view model
        /// </summary>
        private void SensorItemsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as OutputSetupViewModel)?.SensorItemsSelectionChanged.Execute(e);
        }
    }
}
