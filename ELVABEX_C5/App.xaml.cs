/*
 * Logs exceptions the WPF dispatcher reports as unhandled.
 */
using System.Windows;
using LogHandler;

namespace SelneTra
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is not set here, so WPF's default crash behavior still follows the logging.
            ErrorLog.Instance.Log("App DispatcherUnhandledException: " + e.Exception, false);
        }
    }
}
