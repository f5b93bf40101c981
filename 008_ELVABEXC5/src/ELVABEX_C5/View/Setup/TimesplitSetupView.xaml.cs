using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using GalaSoft.MvvmLight.Messaging;
using Model;

namespace SelneTra.View.Setup
{
    /// <summary>
    /// Interaction logic for TimesplitSetupView.xaml
    /// </summary>
    public partial class TimesplitSetupView : UserControl
    {
        public TimesplitSetupView()
        {
            this.InitializeComponent();
        }
    }
}
