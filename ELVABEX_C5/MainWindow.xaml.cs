/*
 * Asks on window close whether to save. If so, it writes the current shop to a file the user
 * picks, then records that file's folder and name in a settings file under the Personal folder.
 * Cancelling the file dialog cancels the close, and answering No closes without saving.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit;
using System.IO;
using Model;
using BinaryHandler;

namespace SelneTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Only Yes leads to saving, and No is also the preset result.
            if (Xceed.Wpf.Toolkit.MessageBox.Show("Do you wish to save before exit? All unsaved changes will be lost!", "Save", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                //Show a save file dialog
                var fileDialog = new System.Windows.Forms.SaveFileDialog();
                fileDialog.Filter = "ELVABEX Save Files (*.c5sgm)|*.c5sgm";
                fileDialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ELVABEX\\ELVABEX C5\\Shops");
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (fileDialog.FileName != null)
                    {
                        // Splitting at the last backslash gives the folder with its trailing
                        // backslash and the bare name, so C:\Shops\a.c5sgm becomes C:\Shops\ and
                        // a.c5sgm.
                        var path = fileDialog.FileName.Substring(0, fileDialog.FileName.LastIndexOf("\\") + 1);
                        var name = fileDialog.FileName.Substring(fileDialog.FileName.LastIndexOf("\\") + 1);
                        //Save the currently loaded file.
                        BinarySerializer.Instance.Serialize(path, name, Settings.Instance.CurrentShop);
                        //Save the location of the saved file
                        Settings.Instance.LastShopPath.LastPath = path;
                        Settings.Instance.LastShopPath.LastName = name;
                        // This is written after the shop file, so the recorded location follows a
                        // completed save call.
                        BinarySerializer.Instance.Serialize(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ELVABEX/ELVABEX C5/Settings/", "Settings.c5sgms", Settings.Instance.LastShopPath);
                    }
                }
                else
                {
                    // Keeps the window open when no file was chosen.
                    e.Cancel = true;
                }
            }
        }
    }
}
