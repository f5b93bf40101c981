/*
 * Backs the first setup page, with commands to choose a background image for the current shop, to
 * replace, save or load the whole shop, and to add or remove areas. Each command is built anew on
 * every property read and picks its action from a string parameter; unmatched strings do nothing.
 * Shop files are split into a directory ending in a backslash and a file name, the same pair that
 * is written to the settings file and read back at startup. Changes that replace or shrink the
 * area list are announced with an UpdateAreas message, and every exception is logged rather than
 * rethrown.
 */
using BinaryHandler;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Xceed.Wpf.Toolkit;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using Model;
using LogHandler;

namespace SelneTra.ViewModel.Setup
{
    public class BaseSetupViewModel : ViewModelBase
    {
        public Settings CurSettings => Settings.Instance;

        /// <summary>
        /// The setup wizard calls this each time the page becomes current; there is no work to do
        /// here.
        /// </summary>
        public void Init()
        {
        }

        public RelayCommand SetBackgroundImg
        {
            get { return new RelayCommand(() => { try { System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

                    ofd.Filter = "Image Files (*.bmp, *.jpg, *.png)|*.bmp;*.jpg;*.png";

                    // The dialog result is not checked; a cancelled dialog leaves FileName empty,
                    // which the next test treats as no choice.
                    ofd.ShowDialog();

                    if (ofd.FileName != "")
                    {
                        // The image is loaded from the chosen absolute file path and stored on the
                        // shop, not on this view model.
                        CurSettings.CurrentShop.AreaImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(ofd.FileName, System.UriKind.Absolute));
                    }
                }
                catch(Exception ex)
                {
                    ErrorLog.Instance.Log("BaseSetupViewModel SetBackgroundImg: " + ex, false);
                }
            }); }
        }

        public RelayCommand<string> ShopCmd
        {
            get
            {
                return new RelayCommand<string>((s) => {
                    try
                    {
                        switch (s)
                        {
                            case "CreateNew":
                                MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show("Creating a new setup will delete all devices and setups! Do you wish to continue?", "Create new setup", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                                // Only an explicit Yes replaces the shop; No is the default
                                // result.
                                if (result == MessageBoxResult.Yes)
                                {
                                        // The new shop needs InitData before use, and UpdateAreas
                                        // tells listeners to rebuild from its areas. The recorded
                                        // last path is left unchanged.
                                        CurSettings.CurrentShop = new Shop();
                                        CurSettings.CurrentShop.InitData();
                                        Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.UpdateAreas));
                                }
                                break;

                            case "SaveAs":
                                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();

                                sfd.Filter = "ELVABEX Save Files (*.c5sgm)|*.c5sgm";
                                sfd.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ELVABEX\\ELVABEX C5\\Shops");

                                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    if (sfd.FileName != null)
                                    {
                                        // Splitting at the last backslash keeps the separator with
                                        // the directory, so C:\Shops\a.c5sgm gives C:\Shops\ and
                                        // a.c5sgm, and startup can rebuild the path by simple
                                        // concatenation.
                                        var filePath = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('\\') + 1);

                                        var fileName = sfd.FileName.Substring(sfd.FileName.LastIndexOf('\\') + 1);

                                        BinarySerializer.Instance.Serialize<Shop>(filePath, fileName, CurSettings.CurrentShop);

                                        Settings.Instance.LastShopPath.LastPath = filePath ;

                                        Settings.Instance.LastShopPath.LastName = fileName;

                                        // Persisting the pair makes this file the one restored at
                                        // the next startup.
                                        BinarySerializer.Instance.Serialize<LastShopPath>(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ELVABEX/ELVABEX C5/Settings/", "Settings.c5sgms", Settings.Instance.LastShopPath);
                                    }
                                }
                                break;

                            case "Load":
                                MessageBoxResult result2 = Xceed.Wpf.Toolkit.MessageBox.Show("Loading a setup will remove all devices and setups and load new ones! Do you wish to continue?", "Load setup", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                                if (result2 == MessageBoxResult.Yes)
                                {
                                    System.Windows.Forms.OpenFileDialog ofd2 = new System.Windows.Forms.OpenFileDialog();

                                    ofd2.Filter = "ELVABEX Save Files (*.c5sgm)|*.c5sgm";
                                    ofd2.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ELVABEX\\ELVABEX C5\\Shops");

                                    // As with the image dialog, a cancel leaves FileName empty and
                                    // loading is skipped.
                                    ofd2.ShowDialog();

                                    if (ofd2.FileName != "")
                                    {
                                        var filePath = ofd2.FileName.Substring(0, ofd2.FileName.LastIndexOf('\\') + 1);

                                        var fileName = ofd2.FileName.Substring(ofd2.FileName.LastIndexOf('\\') + 1);

                                        // If deserialization yields null, the current shop is
                                        // kept. It is still reinitialized, and the chosen file is
                                        // still recorded as the last path.
                                        CurSettings.CurrentShop = BinarySerializer.Instance.DeSerialize<Shop>(filePath, fileName) ?? CurSettings.CurrentShop;
                                        CurSettings.CurrentShop.InitData();

                                        Settings.Instance.LastShopPath.LastPath = filePath;

                                        Settings.Instance.LastShopPath.LastName = fileName;

                                        BinarySerializer.Instance.Serialize<LastShopPath>(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ELVABEX/ELVABEX C5/Settings/", "Settings.c5sgms", Settings.Instance.LastShopPath);

                                        // Sent after the shop is replaced so that area views
                                        // rebuild from the loaded data.
                                        Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.UpdateAreas));
                                    }
                                }
                                break;
                        }
                    }
                    catch(Exception ex)
                    {
                        ErrorLog.Instance.Log("BaseSetupViewModel ShopCmd: " + ex, false);
                    }
            });
            }
        }
        /// <summary>
        /// This is the area AreaCmd acts on: CreateNew sets it and Delete removes it.
        /// </summary>
        Area selectedArea;
        public Area SelectedArea
        {
            get { return selectedArea; }
            set { selectedArea = value; RaisePropertyChanged(() => SelectedArea); }
        }

        public RelayCommand<string> AreaCmd
        {
            get
            {
                return new RelayCommand<string>((s) => {
                    try
                    {
                        switch (s)
                        {
                            case "CreateNew":
                                // The area is selected before it is added, so SelectedArea already
                                // refers to it when the collection changes.
                                SelectedArea = new Area();
                                CurSettings.CurrentShop.AreaCollection.Add(SelectedArea);
                                break;

                            case "Delete":
                                // SelectedArea is not cleared afterwards, so it can still refer to
                                // the removed area. Only deletion sends UpdateAreas; creation does
                                // not.
                                CurSettings.CurrentShop.AreaCollection.Remove(SelectedArea);
                                Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.UpdateAreas));
                                break;
                        }
                    }
                    catch(Exception ex)
                    {
                        ErrorLog.Instance.Log("BaseSetupViewModel AreaCmd: " + ex, false);
                    }
                });
            }
        }
    }
}
