using System.Windows;
using System.Windows.Controls;
using Model;
using GalaSoft.MvvmLight.Messaging;

namespace SelneTra.View.Setup
{
    /// <summary>
    /// Interaction logic for OutputSetupView.xaml
    /// </summary>
    public partial class OutputSetupView : UserControl
    {

        public OutputSetupView()
        {
            this.InitializeComponent();
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.GenericMessage<Messages>>(this, m =>
            {
            });
        }
    }
}
