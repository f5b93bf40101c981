using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
        /// <summary>
        /// The focus handler casts sender to ListViewItem, so it must only be attached to
        /// ListViewItem elements.
        /// </summary>
        public TimesplitSetupView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Selects the week of the row that takes the focus, so that its day boxes act on that week
        /// </summary>
        private void WeekItem_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ((ListViewItem)sender).IsSelected = true;
        }
    }
}
