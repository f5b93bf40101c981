/*
 * Runs the setup wizard: four page view models are created once and kept in a list whose order
 * defines the steps, which are base, device, time and output setup. Navigate moves forward or back
 * along that list. It offers to save the shop when leaving the last page, and at either end it
 * sends a MainWindow message to return to the main screen. Every page change goes through
 * SetupContent, which initializes the incoming page. After navigation or a breadcrumb click,
 * BakeBread rebuilds a row of labels whose Tag holds the page index, or -1 for Home. The hover and
 * click handlers read that Tag to restyle or jump, and they compare it with the current page so
 * that its highlight stays.
 */
using SelneTra.ViewModel.Setup;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Xceed.Wpf.Toolkit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BinaryHandler;
using Model;
using LogHandler;

namespace SelneTra.ViewModel
{
    public class SetupViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the page order used by Next and Previous; its indexes match the breadcrumb Tags 0
        /// to 3.
        /// </summary>
        List<ViewModelBase> baseViewModels;
        BaseSetupViewModel baseSetupViewModel;
        DeviceSetupViewModel deviceSetupViewModel;
        TimesplitSetupViewModel timesplitSetupViewModel;
        OutputSetupViewModel outputSetupViewModel;

        public RelayCommand<string> Navigate
        {
            // Built on each read. The parameter is "Next" or "Previous"; any other value only
            // rebuilds the breadcrumbs.
            get { return new RelayCommand<string>((s) => { try
                {
                    switch (s)
                    {
                        case "Next": if (setupContent != null)
                                {
                                    // On the last page, index 3 of 4, Next offers to save the shop
                                    // and sends MainWindow before wrapping round.
                                    if (baseViewModels.IndexOf(setupContent) == baseViewModels.Count - 1)
                                    {
                                        MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show("Do you wish to save? All unsaved changes will be lost!", "Save", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                                        if (result == MessageBoxResult.Yes)
                                        {
                                            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();

                                            sfd.Filter = "ELVABEX Save Files (*.c5sgm)|*.c5sgm";
                                            sfd.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ELVABEX\\ELVABEX C5\\Shops");

                                            // Saving uses the same path split and last-path
                                            // recording as Save As on the base page, so the saved
                                            // file is the one reloaded at the next startup.
                                            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                            {
                                                if (sfd.FileName != null)
                                                {
                                                    var filePath = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('\\') + 1);

                                                    var fileName = sfd.FileName.Substring(sfd.FileName.LastIndexOf('\\') + 1);

                                                    BinarySerializer.Instance.Serialize<Shop>(filePath, fileName, Settings.Instance.CurrentShop);

                                                    Settings.Instance.LastShopPath.LastPath = filePath;

                                                    Settings.Instance.LastShopPath.LastName = fileName;

                                                    BinarySerializer.Instance.Serialize<LastShopPath>(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/ELVABEX/ELVABEX C5/Settings/", "Settings.c5sgms", Settings.Instance.LastShopPath);
                                                }
                                            }
                                        }

                                        // Sent whether or not the user chose to save.
                                        Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.MainWindow));
                                    }

                                    // The modulo wraps the last page round to the first. From
                                    // index 3, (3 + 1) % 4 = 0, so the wizard is back on base
                                    // setup when it is next shown; from index 1 it gives 2, time
                                    // setup.
                                    SetupContent = baseViewModels[(baseViewModels.IndexOf(setupContent) + 1) % baseViewModels.Count];
                                }
                            break;
                        case "Previous": if (setupContent != null)
                                {
                                    // On the first page, Previous leaves the wizard instead of
                                    // moving, and this break exits the switch with the page
                                    // unchanged.
                                    if(baseViewModels.IndexOf(setupContent) == 0)
                                    {
                                        Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.MainWindow));
                                        break;
                                    }
                                    // From index 2, time setup, this selects index 1, device
                                    // setup.
                                    SetupContent = baseViewModels[baseViewModels.IndexOf(setupContent) - 1];
                                }
                            break;

                        default: break;
                    }
                }
                catch(Exception ex)
                {
                    ErrorLog.Instance.Log("SetupViewModel Navigate: " + ex, false);
                }
                    // Sits outside the try, so the breadcrumbs are rebuilt after every command,
                    // including failed and unknown ones.
                    BakeBread();
            }); }
        }

        /// <summary>
        /// Exposes the page list itself, not a copy.
        /// </summary>
        public List<ViewModelBase> contentList => baseViewModels;

        ViewModelBase setupContent;
        public ViewModelBase SetupContent
        {
            get { return setupContent; }
            set {
                // Init is called on the field of the matching type before the value is stored and
                // announced. A page is therefore initialized each time it becomes current, even if
                // it was current already.
                if(value is TimesplitSetupViewModel)
                {
                    timesplitSetupViewModel.Init();
                }
                else if(value is DeviceSetupViewModel)
                {
                    deviceSetupViewModel.Init();
                }
                else if (value is OutputSetupViewModel)
                {
                    outputSetupViewModel.Init();
                }
                else if (value is BaseSetupViewModel)
                {
                    baseSetupViewModel.Init();
                }
                setupContent = value;
                RaisePropertyChanged(() => SetupContent);
            }
        }

        /// <summary>
        /// Holds a StackPanel of labels built in code; BakeBread replaces it wholesale.
        /// </summary>
        UIElement breadCrumbs;
        public UIElement BreadCrumbs
        {
            get { return breadCrumbs; }
            set { breadCrumbs = value;  RaisePropertyChanged(() => BreadCrumbs); }
        }

        void BakeBread()
        {
            try {
                // A fresh panel is built on each call, so the labels and handlers from the
                // previous build are dropped rather than updated.
                breadCrumbs = new StackPanel() { Orientation = Orientation.Horizontal };

                // Tag -1 marks Home. Tags 0 to 3 equal the page indexes in baseViewModels, and the
                // click and leave handlers rely on that.
                var home = new Label()
                {
                    Content = "Home",
                    Tag = -1,
                    Style = Application.Current.FindResource("Bread") as Style
                };

                var setup = new Label()
                {
                    Content = "Base Setup",
                    Tag = 0,
                    Style = Application.Current.FindResource("Bread") as Style
                };

                var devices = new Label()
                {
                    Content = "Device Setup",
                    Tag = 1,
                    Style = Application.Current.FindResource("Bread") as Style
                };

                var times = new Label()
                {
                    Content = "Time Setup",
                    Tag = 2,
                    Style = Application.Current.FindResource("Bread") as Style
                };

                var output = new Label()
                {
                    Content = "Output Setup",
                    Tag = 3,
                    Style = Application.Current.FindResource("Bread") as Style
                };

                // Only the label of the current page gets the BreadAbove style; the others keep
                // Bread.
                if (setupContent is BaseSetupViewModel)
                {
                    setup.Style = Application.Current.FindResource("BreadAbove") as Style;
                }
                else if (setupContent is DeviceSetupViewModel)
                {
                    devices.Style = Application.Current.FindResource("BreadAbove") as Style;
                }
                else if (setupContent is TimesplitSetupViewModel)
                {
                    times.Style = Application.Current.FindResource("BreadAbove") as Style;
                }
                else if (setupContent is OutputSetupViewModel)
                {
                    output.Style = Application.Current.FindResource("BreadAbove") as Style;
                }

                // Each page label gets click and hover handlers. The separator labels added below
                // get neither, and they have no Tag.
                home.PreviewMouseLeftButtonDown += BreadClick;
                home.MouseEnter += BreadEnter;
                home.MouseLeave += BreadLeave;

                setup.PreviewMouseLeftButtonDown += BreadClick;
                setup.MouseEnter += BreadEnter;
                setup.MouseLeave += BreadLeave;

                devices.PreviewMouseLeftButtonDown += BreadClick;
                devices.MouseEnter += BreadEnter;
                devices.MouseLeave += BreadLeave;

                times.PreviewMouseLeftButtonDown += BreadClick;
                times.MouseEnter += BreadEnter;
                times.MouseLeave += BreadLeave;

                output.PreviewMouseLeftButtonDown += BreadClick;
                output.MouseEnter += BreadEnter;
                output.MouseLeave += BreadLeave;

                (breadCrumbs as StackPanel).Children.Add(home);
                (breadCrumbs as StackPanel).Children.Add(new Label()
                {
                    Content = " >> ",
                    Style = Application.Current.FindResource("Bread") as Style
                });
                (breadCrumbs as StackPanel).Children.Add(setup);
                (breadCrumbs as StackPanel).Children.Add(new Label()
                {
                    Content = " >> ",
                    Style = Application.Current.FindResource("Bread") as Style
                });
                (breadCrumbs as StackPanel).Children.Add(devices);
                (breadCrumbs as StackPanel).Children.Add(new Label()
                {
                    Content = " >> ",
                    Style = Application.Current.FindResource("Bread") as Style
                });
                (breadCrumbs as StackPanel).Children.Add(times);
                (breadCrumbs as StackPanel).Children.Add(new Label()
                {
                    Content = " >> ",
                    Style = Application.Current.FindResource("Bread") as Style
                });
                (breadCrumbs as StackPanel).Children.Add(output);
            }
            catch(Exception ex)
            {
                ErrorLog.Instance.Log("SetupViewModel BakeBread: " + ex, false);
            }
            // Raised directly because the field was set without going through the property setter.
            // It runs even when building failed partway.
            RaisePropertyChanged(() => BreadCrumbs);
        }

        public SetupViewModel()
        {
            // The four pages must exist before SetupContent is set, since its setter calls Init on
            // these fields.
            baseViewModels = new List<ViewModelBase>();

            baseSetupViewModel = new BaseSetupViewModel();
            deviceSetupViewModel = new DeviceSetupViewModel();
            timesplitSetupViewModel = new TimesplitSetupViewModel();
            outputSetupViewModel = new OutputSetupViewModel();

            // Insertion order defines the wizard steps and must stay in step with the breadcrumb
            // Tags.
            baseViewModels.Add(baseSetupViewModel);
            baseViewModels.Add(deviceSetupViewModel);
            baseViewModels.Add(timesplitSetupViewModel);
            baseViewModels.Add(outputSetupViewModel);

            // The first page is initialized through the setter, and then the breadcrumbs are built
            // so that the view has them on first display.
            SetupContent = baseViewModels.First();
            BakeBread();
        }

        /// <summary>
        /// Highlights any label under the pointer; BreadLeave decides whether the highlight stays.
        /// </summary>
        void BreadEnter(object s, EventArgs e)
        {
            try
            {
                if (s is Label)
                {
                    (s as Label).Style = Application.Current.FindResource("BreadAbove") as Style;
                }
            }
            catch(Exception ex)
            {
                ErrorLog.Instance.Log("SetupViewModel BreadEnter: " + ex, false);
            }
        }

        /// <summary>
        /// Restores the plain style when the pointer leaves, except on the current page's label.
        /// </summary>
        void BreadLeave(object s, EventArgs e)
        {
            try
            {
                if (s is Label)
                {
                    // Tag is boxed, so the int constant cases match only labels tagged with those
                    // values.
                    switch ((s as Label).Tag)
                    {
                        // Home is never the current page, so its label always reverts.
                        case -1:(s as Label).Style = Application.Current.FindResource("Bread") as Style; break;
                        case 0:
                            // The current page's label keeps BreadAbove when the pointer leaves,
                            // matching the style BakeBread set.
                            if (setupContent is BaseSetupViewModel) break;

                            (s as Label).Style = Application.Current.FindResource("Bread") as Style;
                            break;
                        case 1:
                            if (setupContent is DeviceSetupViewModel) break;

                            (s as Label).Style = Application.Current.FindResource("Bread") as Style;
                            break;
                        case 2:
                            if (setupContent is TimesplitSetupViewModel) break;

                            (s as Label).Style = Application.Current.FindResource("Bread") as Style;
                            break;
                        case 3:
                            if (setupContent is OutputSetupViewModel) break;

                            (s as Label).Style = Application.Current.FindResource("Bread") as Style;
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                ErrorLog.Instance.Log("SetupViewModel BreadLeave: " + ex, false);
            }
        }

        /// <summary>
        /// Jumps straight to the page whose index is in the clicked label's Tag, then rebuilds the
        /// breadcrumbs.
        /// </summary>
        void BreadClick(object s, EventArgs e)
        {
            try
            {
                if (s is Label)
                {
                    switch ((s as Label).Tag)
                    {
                        case -1:
                            // Home returns to the main screen and resets the wizard to base setup,
                            // so the next visit starts at the first step.
                            Messenger.Default.Send<GenericMessage<Messages>>(new GenericMessage<Messages>(Messages.MainWindow));
                            SetupContent = baseSetupViewModel;
                            break;
                        case 0:
                            // Clicking the current page does nothing, which avoids running its
                            // Init again.
                            if (setupContent is BaseSetupViewModel) break;

                            SetupContent = baseSetupViewModel;
                            break;
                        case 1:
                            if (setupContent is DeviceSetupViewModel) break;

                            SetupContent = deviceSetupViewModel;
                            break;
                        case 2:
                            if (setupContent is TimesplitSetupViewModel) break;

                            SetupContent = timesplitSetupViewModel;
                            break;
                        case 3:
                            if (setupContent is OutputSetupViewModel) break;

                            SetupContent = outputSetupViewModel;
                            break;
                    }
                    // The rebuild discards the clicked label, so its hover style does not linger
                    // and the new current page is highlighted.
                    BakeBread();
                }
            }
            catch(Exception ex)
            {
                ErrorLog.Instance.Log("SetupViewModel BreadClick: " + ex, false);
            }
        }
    }
}
