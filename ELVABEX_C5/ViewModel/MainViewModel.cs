/*
 * Acts as the top-level view model: on construction it restores the last used shop from disk,
 * starts output and initializes the shop data. It then switches the displayed content between a
 * default page and a setup page when messenger messages arrive. The MainContent setter is the one
 * place that swaps the AutoPreview setting: it parks the value while the default page is shown and
 * restores it on entering setup. Loading failures are logged and leave the shop already held by
 * Settings in place.
 */
using BinaryHandler;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using LogHandler;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Model;
using OutputHandler;

namespace SelneTra.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        DefaultViewModel defaultViewModel;
        SetupViewModel setupViewModel;
        public Shop CurShop => Settings.Instance.CurrentShop;
        ViewModelBase mainContent;
        public ViewModelBase MainContent
        {
            get { return mainContent; }
            set
            {
                mainContent = value;
                if (value is SetupViewModel)
                {
                    Settings.Instance.AutoPreview = Settings.Instance.oldAutoPreview;
                }
                else if (value is DefaultViewModel)
                {
                    Settings.Instance.oldAutoPreview = Settings.Instance.AutoPreview;
                    Settings.Instance.AutoPreview = null;
                }
                RaisePropertyChanged(() => MainContent);
            }
        }

        public MainViewModel()
        {
            // Restoring is tried only when the settings file exists; without it the shop already
            // held by Settings stays current.
            if(File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ELVABEX/ELVABEX C5/Settings/Settings.c5sgms"))
            {
                try
                {
                    Settings.Instance.LastShopPath = BinaryHandler.BinarySerializer.Instance.DeSerialize<LastShopPath>(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ELVABEX/ELVABEX C5/Settings/", "Settings.c5sgms");
                }
                catch (Exception ex)
                {
                    LogHandler.ErrorLog.Instance.Log("MainViewModel 1: " + ex, false);
                }

                // Kept apart from the previous try so that a failed settings read is logged and
                // this block still runs; the null check below covers that case.
                try
                {
                    if (Settings.Instance.LastShopPath != null && Settings.Instance.LastShopPath.LastPath != string.Empty && Settings.Instance.LastShopPath.LastName != string.Empty)
                    {
                        // LastPath and LastName are joined by plain concatenation, so LastPath
                        // must end with a separator, as the save commands store it.
                        if (File.Exists(Settings.Instance.LastShopPath.LastPath + Settings.Instance.LastShopPath.LastName))
                        {
                            Settings.Instance.CurrentShop = BinaryHandler.BinarySerializer.Instance.DeSerialize<Shop>(Settings.Instance.LastShopPath.LastPath, Settings.Instance.LastShopPath.LastName) ?? Settings.Instance.CurrentShop;
                        }
                        else if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ELVABEX/ELVABEX C5/Shops/"))
                        {
                            var lastFile = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ELVABEX/ELVABEX C5/Shops/", "*", SearchOption.TopDirectoryOnly).FirstOrDefault(s => s.EndsWith(".c5sgm"));

                            if (lastFile != null)
                            {
                                // A backslash is appended so that directory plus name follow the
                                // same convention as LastShopPath; a null result keeps the current
                                // shop.
                                Settings.Instance.CurrentShop = BinaryHandler.BinarySerializer.Instance.DeSerialize<Shop>(Path.GetDirectoryName(lastFile) + "\\", Path.GetFileName(lastFile)) ?? Settings.Instance.CurrentShop;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    LogHandler.ErrorLog.Instance.Log("MainViewModel 2: " + ex, false);
                }
            }

            OutputController.Instance.Init();

            Settings.Instance.CurrentShop.InitData();

            // The handler reads the child view model fields when a message arrives, and it assigns
            // through MainContent so that the AutoPreview swap runs.
            Messenger.Default.Register<GenericMessage<Messages>>(this, (m) =>
            {
                if(m.Content.Equals(Messages.MainWindow))
                {
                    try
                    {
                        MainContent = defaultViewModel;
                    }
                    catch(Exception ex)
                    {
                        LogHandler.ErrorLog.Instance.Log("MainViewModel Messenger:" + ex, false);
                    }
                }
                else if (m.Content.Equals(Messages.SetupWindow))
                {
                    MainContent = setupViewModel;
                }
            });

            setupViewModel = new SetupViewModel();
            defaultViewModel = new DefaultViewModel();
            // This sets the field rather than the property, so the startup page neither raises
            // change notification nor clears AutoPreview.
            mainContent = defaultViewModel;
        }
    }
}
