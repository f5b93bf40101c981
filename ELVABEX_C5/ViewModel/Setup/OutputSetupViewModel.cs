/*
 * Drives a WPF setup screen where the current shop's lighting outputs and sensor outputs are
 * edited for one day split or day group at a time. Settings.Instance supplies the shop.
 * SelectedDaySplit picks the day, and Init starts it at the split active now. SelectedDevice then
 * picks a device, whose Output for that day appears as SelectedOutput. For QR and proximity sensor
 * outputs, SelectedSensorItem picks a light whose OutputLight is kept inside the sensor output or
 * inside a QR sales object. Commands edit the DMX colour lists of the active output, and
 * SyncOutputs copies the result to the other selected outputs of the same device type.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using LogHandler;
using Model;
using SelneTra.PartialView.Outputs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SelneTra.ViewModel.Setup
{
    /// <summary>
    /// The output properties (SelectedOutput, SelectedOutputs, SelectedSensorOutput,
    /// SelectedSensorOutputs) keep no field. Each get recomputes them from the current day, device,
    /// sensor item and sales object. For that reason the selection setters raise change
    /// notifications for them, or raise an empty name, so that bindings read them again.
    /// </summary>
    public class OutputSetupViewModel : ViewModelBase
    {

        #region Declares

        /// <summary>
        /// These settings views are created once per view model. The setters of SelectedDevice and
        /// SelectedSensorItem assign one of these instances to the content properties instead of
        /// building a new control, so a view keeps its state when the user switches away from a
        /// device and back.
        /// </summary>
        private RGBW _rgbw = new RGBW();
        private White _white = new White();
        private WhiteTuneable _whiteTuneable = new WhiteTuneable();
        private ProximitySensor _proximitySensor = new ProximitySensor();
        private QRSensor _qrSensor = new QRSensor();
        /// <summary>
        /// The sensor copies are separate instances flagged IsSensor. This keeps the light view
        /// shown inside a sensor output apart from the one shown for a plain light output, which
        /// matters because a WPF element can have only one visual parent at a time.
        /// </summary>
        private RGBW _SensorRGBW = new RGBW() { IsSensor = true };
        private White _SensorWhite = new White() { IsSensor = true };
        private WhiteTuneable _SensorWhiteTuneable = new WhiteTuneable() { IsSensor = true };

        #endregion

        #region Properties

        /// <summary>
        /// Returns the current Shop from the Singleton Class
        /// </summary>
        public Shop CurShop
        {
            get
            {
                // Read from the singleton on every get, so a change of current shop is seen on the
                // next read. No change notification comes from this class when that happens.
                return Settings.Instance.CurrentShop;
            }
        }

        /// <summary>
        /// Returns the current settings class
        /// </summary>
        public Settings CurSettings
        {
            get
            {
                return Settings.Instance;
            }
        }

        /// <summary>
        /// Each get builds a new command. Running it goes through the SetOutputPopup setter, which
        /// may close an open nested popup instead of opening the main one.
        /// </summary>
        public RelayCommand GridOutputter
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SetOutputPopup = true;
                });
            }
        }

        public RelayCommand<string> SetProxIndex
        {
            get
            {
                return new RelayCommand<string>((s) =>
                {
                    int i = 0;
                    Int32.TryParse(s, out i);
                });
            }
        }

        /// <summary>
        /// Inverts Identifying on each device in StandbyDevices on its own, so a mixed set stays
        /// mixed. For example, devices with true, false and true become false, true and false.
        /// </summary>
        public RelayCommand ToggleIdentify
        {
            get
            {
                return new RelayCommand(() =>
                {
                    foreach (Device d in StandbyDevices)
                    {
                        d.Identifying = !d.Identifying;
                    }
                });
            }
        }


        #region OutputselectionProperties

        /// <summary>
        /// Holds the settings view for the light chosen inside a sensor output. SelectedSensorItem
        /// sets it, and only for RGB and White devices.
        /// </summary>
        private System.Windows.Controls.UserControl outputSensorSettingsContent;
        public System.Windows.Controls.UserControl OutputSensorSettingsContent
        {
            get
            {
                return outputSensorSettingsContent;
            }
            set
            {
                outputSensorSettingsContent = value;
                RaisePropertyChanged("OutputSensorSettingsContent");
            }
        }

        /// <summary>
        /// Holds the settings view for SelectedDevice. The SelectedDevice setter chooses it from
        /// the device type.
        /// </summary>
        private System.Windows.Controls.UserControl outputSettingsContent;
        public System.Windows.Controls.UserControl OutputSettingsContent
        {
            get
            {
                return outputSettingsContent;
            }
            set
            {
                outputSettingsContent = value;
                RaisePropertyChanged("OutputSettingsContent");
            }
        }


        #endregion

        #region Popup properties

        private bool setOutputPopup;
        /// <summary>
        /// Nested popups close before the main one. A write while the sensor popup or the QR device
        /// popup is open closes that popup and leaves setOutputPopup unchanged. For example, with
        /// the sensor popup open, writing false hides only the sensor popup, and a second write of
        /// false then hides the main popup.
        /// </summary>
        public bool SetOutputPopup
        {
            get
            {
                return setOutputPopup;
            }
            set
            {
                // The sensor popup is checked before the QR device popup. When both are open, the
                // first write clears only the sensor popup.
                if (SetSensorOutputPopup)
                {
                    SetSensorOutputPopup = false;
                }
                else if (SelectDeviceToQROutputPopup)
                {
                    SelectDeviceToQROutputPopup = false;
                }
                else
                {
                    setOutputPopup = value;
                }
                // SelectedColorIndex starts at 0, so this branch runs only after something has set
                // the index below zero. Opening the popup then selects the first DMX colour of the
                // light output and resets the index to 0, so the colour editor does not start
                // empty.
                if (value && SelectedColorIndex < 0 && SelectedOutput != null && SelectedOutput is OutputLight)
                {
                    SelectedColor = (SelectedOutput as OutputLight).DMX.FirstOrDefault();
                    SelectedColorIndex = 0;
                }

                RaisePropertyChanged("SetOutputPopup");
            }
        }

        private bool setSensorOutputPopup;
        public bool SetSensorOutputPopup
        {
            get
            {
                return setSensorOutputPopup;
            }
            set
            {
                setSensorOutputPopup = value;
                RaisePropertyChanged("SetSensorOutputPopup");
            }
        }

        /// <summary>
        /// Follows the same rule as SetOutputPopup. While the sensor popup is open, a write closes
        /// that popup and leaves this flag as it was.
        /// </summary>
        private bool selectDeviceToQROutputPopup;
        public bool SelectDeviceToQROutputPopup
        {
            get
            {
                return selectDeviceToQROutputPopup;
            }
            set
            {
                // The flag is always raised afterwards, even when only the sensor popup changed,
                // so bindings read the unchanged value again.
                if (SetSensorOutputPopup)
                {
                    SetSensorOutputPopup = false;
                }
                else
                {
                    selectDeviceToQROutputPopup = value;
                }
                RaisePropertyChanged("SelectDeviceToQROutputPopup");
            }
        }

        /// <summary>
        /// The argument picks what to step. True steps through the sensor items of a sensor output,
        /// and false steps through the light devices. When the standby list holds several types,
        /// the command jumps to the next item whose Type differs from the current one, wrapping to
        /// the start. It then rebuilds the selected list with every standby item of that type. When
        /// the standby list has exactly one item, it steps one place along the shop's device list
        /// with wrap-around.
        /// </summary>
        public RelayCommand<bool> NextDevice
        {
            get
            {
                return new RelayCommand<bool>((b) =>
                {
                    try
                    {

                        // Both branches need SelectedDevice. With no device selected the command
                        // does nothing except send the UpdateList message.
                        if (SelectedDevice != null && b != false)
                        {
                            #region Move sensors only

                            // Count above SelectedSensorItems.Count means at least one standby
                            // item has another type. If every standby item shares one type, both
                            // counts match and nothing moves. In the single-item case that
                            // follows, the next DMX-capable shop device is taken with modulo wrap,
                            // so the last device is followed by the first.
                            if (StandbySensorItems.Count > 1 && StandbySensorItems.Count > SelectedSensorItems.Count)
                            {
                                // If SelectedSensorItem is not in the list, IndexOf gives -1 and
                                // the forward scan starts at index 0.
                                int index = StandbySensorItems.IndexOf(SelectedSensorItem);
                                while (index + 1 < StandbySensorItems.Count)
                                {
                                    index++;
                                    if (StandbySensorItems[index].Type != SelectedSensorItem.Type)
                                    {
                                        // AutoChanging makes the two SelectionChanged commands
                                        // ignore grid events raised while these lists are
                                        // replaced. Without it, those events would rebuild the
                                        // lists from the grid's selection and undo the jump.
                                        AutoChanging = true;
                                        SelectedSensorItem = StandbySensorItems[index];
                                        SelectedSensorItems = new ObservableCollection<Device>();
                                        foreach (Device d in StandbySensorItems.Where(d => d.Type == StandbySensorItems[index].Type))
                                        {
                                            SelectedSensorItems.Add(d);
                                        }
                                        AutoChanging = false;
                                        // After the jump, SelectedColor moves to the first colour
                                        // of the new sensor item's output. The colour editor would
                                        // otherwise keep showing a DMXOutput that belongs to the
                                        // previous item.
                                        if (SelectedSensorOutput is OutputLight)
                                        {
                                            SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                        }
                                        return;
                                    }
                                }

                                // This is the wrap-around half of the scan, from index 0 up to
                                // just before the current item. It runs only when nothing after
                                // the current item had a different type.
                                for (index = 0; index < StandbySensorItems.IndexOf(SelectedSensorItem); index++)
                                {
                                    if (StandbySensorItems[index].Type != SelectedSensorItem.Type)
                                    {
                                        AutoChanging = true;
                                        SelectedSensorItem = StandbySensorItems[index];
                                        SelectedSensorItems = new ObservableCollection<Device>();
                                        foreach (Device d in StandbySensorItems.Where(d => d.Type == StandbySensorItems[index].Type))
                                        {
                                            SelectedSensorItems.Add(d);
                                        }
                                        AutoChanging = false;
                                        if (SelectedSensorOutput is OutputLight)
                                        {
                                            SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                        }
                                        return;
                                    }
                                }
                            }
                            else if (StandbySensorItems.Count == 1)
                            {
                                // looping for each device (sensor+lights) 
                                SelectedSensorItem = CurShop.DeviceCollection.Where(d => d.HasDMX).ToList()[(CurShop.DeviceCollection.Where(d => d.HasDMX).ToList().IndexOf(SelectedSensorItem) + 1) % CurShop.DeviceCollection.Where(d => d.HasDMX).ToList().Count];

                                // after getting the device we have to add the output for this sensor device if it doesnt exist
                                if (SelectedOutput is OutputQRSensor && SelectedSalesObject != null)
                                {
                                    // The newly chosen device gets an OutputLight in the sales
                                    // object if it has none, keyed by its ID and sized by its
                                    // Channels. This ensures that SelectedSensorOutput finds
                                    // something to edit. The DeviceRef check stops a device from
                                    // being added twice.
                                    if (SelectedSalesObject.OutputsToApply.FirstOrDefault(d => d.DeviceRef.Equals(SelectedSensorItem.ID)) == null)
                                    {
                                        SelectedSalesObject.OutputsToApply.Add(new OutputLight(SelectedSensorItem.ID, SelectedSensorItem.Channels));
                                    }
                                    if (SelectedSensorOutput is OutputLight)
                                    {
                                        SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                    }
                                    // An empty property name tells WPF that every property
                                    // changed. All computed output properties are then read again
                                    // for the new sensor item.
                                    RaisePropertyChanged("");
                                }
                                else if (SelectedOutput is OutputProximitySensor)
                                {
                                    // For a proximity sensor, the OutputLight entries live on the
                                    // sensor output itself rather than on a sales object. Apart
                                    // from that, the add-if-missing rule is the same as for QR.
                                    if ((SelectedOutput as OutputProximitySensor).OutputsToApply.FirstOrDefault(d => d.DeviceRef.Equals(SelectedSensorItem.ID)) == null)
                                    {
                                        (SelectedOutput as OutputProximitySensor).OutputsToApply.Add(new OutputLight(SelectedSensorItem.ID, SelectedSensorItem.Channels));
                                    }
                                    if (SelectedSensorOutput is OutputLight)
                                    {
                                        SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                    }
                                    RaisePropertyChanged("");
                                }
                            }

                            #endregion
                        }
                        else if (SelectedDevice != null)
                        {
                            #region Move lights only
                            ///StandbyDevices
                            if (StandbyDevices.Count > 1 && StandbyDevices.Count > SelectedDevices.Count)
                            {
                                // This is the light branch, mirroring the sensor scan over
                                // StandbyDevices and SelectedDevices. For example, with standby
                                // devices RGB a, RGB b and White c and a selected, it moves to c
                                // and the selected list becomes c alone. A second step finds
                                // nothing after c, wraps, and returns to a, with a and b selected.
                                int index = StandbyDevices.IndexOf(SelectedDevice);
                                while (index + 1 < StandbyDevices.Count)
                                {
                                    index++;
                                    if (StandbyDevices[index].Type != SelectedDevice.Type)
                                    {
                                        AutoChanging = true;
                                        SelectedDevice = StandbyDevices[index];
                                        SelectedDevices = new ObservableCollection<Device>();
                                        foreach (Device d in StandbyDevices.Where(d => d.Type == StandbyDevices[index].Type))
                                        {
                                            SelectedDevices.Add(d);
                                        }
                                        AutoChanging = false;
                                        if (SelectedOutput is OutputLight)
                                        {
                                            SelectedColor = (SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                        }
                                        return;
                                    }
                                }

                                // The wrap-around scan runs from the start of StandbyDevices up to
                                // the current device and picks the first device whose type
                                // differs.
                                for (index = 0; index < StandbyDevices.IndexOf(SelectedDevice); index++)
                                {
                                    if (StandbyDevices[index].Type != SelectedDevice.Type)
                                    {
                                        AutoChanging = true;
                                        SelectedDevice = StandbyDevices[index];
                                        SelectedDevices = new ObservableCollection<Device>();
                                        foreach (Device d in StandbyDevices.Where(d => d.Type == StandbyDevices[index].Type))
                                        {
                                            SelectedDevices.Add(d);
                                        }
                                        AutoChanging = false;
                                        if (SelectedOutput is OutputLight)
                                        {
                                            SelectedColor = (SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                        }
                                        return;
                                    }
                                }
                            }
                            else if (StandbyDevices.Count == 1)
                            {
                                // looping for each device (sensor+lights) 
                                SelectedDevice = CurShop.DeviceCollection[(CurShop.DeviceCollection.IndexOf(SelectedDevice) + 1) % CurShop.DeviceCollection.Count];
                                // Here the step runs over the whole shop device list, sensors
                                // included, through the SelectedDevice setter. For example, with
                                // five devices, position 4 goes to (4+1)%5, which is 0. The setter
                                // clears SelectedGroup and swaps the settings view.
                                if (SelectedOutput is OutputLight)
                                {
                                    SelectedColor = (SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                }
                            }
                            #endregion
                        }

                    }
                    catch (Exception _ex)
                    {
                        // Any exception in the stepping logic is logged and swallowed, so the
                        // command never throws into the view.
                        ErrorLog.Instance.Log("OutputSetupViewModel NextDevice: " + _ex);
                    }

                    // Control reaches this line only when no branch returned early. The UpdateList
                    // message is sent after single-item cycling, after a step that did nothing, or
                    // after a logged exception, but not after a type jump.
                    Messenger.Default.Send(new GenericMessage<Messages>(Messages.UpdateList));
                });
            }
        }

        /// <summary>
        /// Mirrors NextDevice in the opposite direction, with the same true-for-sensors argument
        /// and the same AutoChanging guard. Unlike NextDevice, it sends no UpdateList message.
        /// </summary>
        public RelayCommand<bool> PrevDevice
        {
            get
            {
                return new RelayCommand<bool>((b) =>
                {
                    try
                    {
                        if (SelectedDevice != null && b != false)
                        {
                            #region Move sensors only

                            if (StandbySensorItems.Count > 1 && StandbySensorItems.Count > SelectedSensorItems.Count)
                            {
                                int index = StandbySensorItems.IndexOf(SelectedSensorItem);
                                // The backward scan runs from the current item down to index 0. It
                                // stops at the first item whose type differs from the current one.
                                while (index > 0)
                                {
                                    index--;
                                    if (StandbySensorItems[index].Type != SelectedSensorItem.Type)
                                    {
                                        AutoChanging = true;
                                        SelectedSensorItem = StandbySensorItems[index];
                                        SelectedSensorItems = new ObservableCollection<Device>();
                                        foreach (Device d in StandbySensorItems.Where(d => d.Type == StandbySensorItems[index].Type))
                                        {
                                            SelectedSensorItems.Add(d);
                                        }
                                        AutoChanging = false;
                                        if (SelectedSensorOutput is OutputLight)
                                        {
                                            SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                        }
                                        return;
                                    }
                                }

                                // For the wrap-around, the scan starts from the end and moves down
                                // to just above the current item, so it lands on the last item of
                                // the other type. For example, with RGB a, White b and White c and
                                // a current, the result is c, and both b and c are selected.
                                index = StandbySensorItems.Count;
                                while (index > StandbySensorItems.IndexOf(SelectedSensorItem))
                                {
                                    index--;
                                    if (StandbySensorItems[index].Type != SelectedSensorItem.Type)
                                    {
                                        AutoChanging = true;
                                        SelectedSensorItem = StandbySensorItems[index];
                                        SelectedSensorItems = new ObservableCollection<Device>();
                                        foreach (Device d in StandbySensorItems.Where(d => d.Type == StandbySensorItems[index].Type))
                                        {
                                            SelectedSensorItems.Add(d);
                                        }
                                        AutoChanging = false;
                                        if (SelectedSensorOutput is OutputLight)
                                        {
                                            SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                        }
                                        return;
                                    }
                                }
                            }
                            else if (StandbySensorItems.Count == 1)
                            {
                                // looping for each device (sensor+lights) 
                                if (CurShop.DeviceCollection.Where(d => d.HasDMX).ToList().IndexOf(SelectedSensorItem) <= 0)
                                {
                                    // A current sensor item that is first among the DMX-capable
                                    // devices, or missing from them, wraps to the last DMX-capable
                                    // device.
                                    SelectedSensorItem = CurShop.DeviceCollection.Last(d => d.HasDMX);
                                }
                                else
                                {
                                    // Otherwise the previous DMX-capable device in shop order is
                                    // taken. After that, a missing OutputLight is created for it,
                                    // as in NextDevice.
                                    SelectedSensorItem = CurShop.DeviceCollection.Where(d => d.HasDMX).ToList()[CurShop.DeviceCollection.Where(d => d.HasDMX).ToList().IndexOf(SelectedSensorItem) - 1];
                                }
                                // after getting the device we have to add the output for this sensor device if it doesnt exist
                                if (SelectedOutput is OutputQRSensor && SelectedSalesObject != null)
                                {
                                    if (SelectedSalesObject.OutputsToApply.FirstOrDefault(d => d.DeviceRef.Equals(SelectedSensorItem.ID)) == null)
                                    {
                                        SelectedSalesObject.OutputsToApply.Add(new OutputLight(SelectedSensorItem.ID, SelectedSensorItem.Channels));
                                    }
                                    if (SelectedSensorOutput is OutputLight)
                                    {
                                        SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                    }
                                    RaisePropertyChanged("");
                                }
                                else if (SelectedOutput is OutputProximitySensor)
                                {
                                    if ((SelectedOutput as OutputProximitySensor).OutputsToApply.FirstOrDefault(d => d.DeviceRef.Equals(SelectedSensorItem.ID)) == null)
                                    {
                                        (SelectedOutput as OutputProximitySensor).OutputsToApply.Add(new OutputLight(SelectedSensorItem.ID, SelectedSensorItem.Channels));
                                    }
                                    if (SelectedSensorOutput is OutputLight)
                                    {
                                        SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                    }
                                    RaisePropertyChanged("");
                                }
                            }

                            #endregion
                        }
                        else if (SelectedDevice != null)
                        {
                            #region Move lights only
                            ///StandbyDevices
                            if (StandbyDevices.Count > 1 && StandbyDevices.Count > SelectedDevices.Count)
                            {
                                int index = StandbyDevices.IndexOf(SelectedDevice);
                                while (index > 0)
                                {
                                    index--;
                                    if (StandbyDevices[index].Type != SelectedDevice.Type)
                                    {
                                        AutoChanging = true;
                                        SelectedDevice = StandbyDevices[index];
                                        SelectedDevices = new ObservableCollection<Device>();
                                        foreach (Device d in StandbyDevices.Where(d => d.Type == StandbyDevices[index].Type))
                                        {
                                            SelectedDevices.Add(d);
                                        }
                                        AutoChanging = false;
                                        if (SelectedOutput is OutputLight)
                                        {
                                            SelectedColor = (SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                        }
                                        return;
                                    }
                                }

                                index = StandbyDevices.Count;
                                while (index > StandbyDevices.IndexOf(SelectedDevice))
                                {
                                    index--;
                                    if (StandbyDevices[index].Type != SelectedDevice.Type)
                                    {
                                        AutoChanging = true;
                                        SelectedDevice = StandbyDevices[index];
                                        SelectedDevices = new ObservableCollection<Device>();
                                        foreach (Device d in StandbyDevices.Where(d => d.Type == StandbyDevices[index].Type))
                                        {
                                            SelectedDevices.Add(d);
                                        }
                                        AutoChanging = false;
                                        if (SelectedOutput is OutputLight)
                                        {
                                            SelectedColor = (SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                        }
                                        return;
                                    }
                                }
                            }
                            else if (StandbyDevices.Count == 1)
                            {
                                // looping for each device (sensor+lights) 
                                if (CurShop.DeviceCollection.IndexOf(SelectedDevice) == 0)
                                {
                                    // The first shop device wraps to the last one. Otherwise the
                                    // previous device is taken through the SelectedDevice setter.
                                    SelectedDevice = CurShop.DeviceCollection.Last();
                                }
                                else
                                {
                                    SelectedDevice = CurShop.DeviceCollection[CurShop.DeviceCollection.IndexOf(SelectedDevice) - 1];
                                }
                                if (SelectedOutput is OutputLight)
                                {
                                    SelectedColor = (SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                }
                            }
                            #endregion
                        }
                    }
                    catch (Exception _ex)
                    {
                        ErrorLog.Instance.Log("OutputSetupViewModel PrevDevice: " + _ex);
                    }
                });
            }
        }

        /// <summary>
        /// Raises SelectedColor again without changing it. Bindings then re-read the same DMXOutput
        /// object after its contents were changed in place.
        /// </summary>
        public RelayCommand RefreshOutputPreview
        {
            get
            {
                return new RelayCommand(() =>
                {
                    RaisePropertyChanged("SelectedColor");
                });
            }
        }

        /// <summary>
        /// Returns a RelayCommand with an object as parameter to select a device for Qr sensors
        /// </summary>
        public RelayCommand<object> SelectDeviceToSensor
        {
            // The argument is checked only for being a Device. The devices that get outputs come
            // from SelectedSensorItems for a QR sales object and from StandbySensorItems for a
            // proximity output. Each device without an OutputLight gets one, so running the
            // command twice adds nothing new.
            get
            {
                return new RelayCommand<object>((o) =>
                {
                    try
                    {
                        if (o is Device)
                        {
                            if (SelectedOutput != null)
                            {
                                if (SelectedOutput is OutputQRSensor && SelectedSalesObject != null)
                                {
                                    if (SelectedSensorItems.Count > 0)
                                    {
                                        // The check on Count > 0 is only a guard. The loop itself
                                        // would add nothing for an empty list.
                                        foreach (Device sensor in SelectedSensorItems)
                                        {
                                            if (SelectedSalesObject.OutputsToApply.FirstOrDefault(d => d.DeviceRef.Equals(sensor.ID)) == null)
                                            {
                                                SelectedSalesObject.OutputsToApply.Add(new OutputLight(sensor.ID, sensor.Channels));
                                            }
                                        }
                                    }
                                    if (SelectedSensorOutput is OutputLight)
                                    {
                                        SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                    }
                                    RaisePropertyChanged("");
                                }
                                else if (SelectedOutput is OutputProximitySensor)
                                {
                                    // Proximity outputs take every standby sensor item, whatever
                                    // its type. QR sales objects take only the items of the
                                    // selected type.
                                    if (StandbySensorItems.Count > 0)
                                    {
                                        foreach (Device sensor in StandbySensorItems)
                                        {
                                            if ((SelectedOutput as OutputProximitySensor).OutputsToApply.FirstOrDefault(d => d.DeviceRef.Equals(sensor.ID)) == null)
                                            {
                                                (SelectedOutput as OutputProximitySensor).OutputsToApply.Add(new OutputLight(sensor.ID, sensor.Channels));
                                            }
                                        }
                                    }
                                    if (SelectedSensorOutput is OutputLight)
                                    {
                                        SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                    }
                                    RaisePropertyChanged("");
                                }
                            }
                        }
                    }
                    catch (Exception _ex)
                    {
                        ErrorLog.Instance.Log("OutputSetupViewModel SelectDeviceToSensor: " + _ex);
                    }
                });
            }
        }

        /// <summary>
        /// Returns a RelayCommand with an object as parameter to remove a device from a Qr sensor
        /// </summary>
        public RelayCommand<object> RemoveDeviceFromSensor
        {
            get
            {
                // The two modes differ in what they remove. For a QR sales object, only the
                // OutputLight whose DeviceRef matches the passed device is removed. For a
                // proximity output, the OutputLight of every standby sensor item is removed,
                // whatever device was passed.
                return new RelayCommand<object>((o) =>
                {
                    try
                    {
                        if (o is Device)
                        {
                            if (SelectedOutput != null)
                            {
                                if (SelectedOutput is OutputQRSensor && SelectedSalesObject != null)
                                {
                                    // When the device has no entry, nothing is removed and no
                                    // change is raised.
                                    OutputLight op = SelectedSalesObject.OutputsToApply.FirstOrDefault(op2 => op2.DeviceRef.Equals((o as Device).ID));
                                    if (op != null)
                                    {
                                        SelectedSalesObject.OutputsToApply.Remove(op);
                                        RaisePropertyChanged("");
                                    }
                                }
                                else if (SelectedOutput is OutputProximitySensor)
                                {
                                    // Standby items that have no OutputLight are skipped. The
                                    // refresh below runs even if nothing was removed.
                                    foreach (Device item in StandbySensorItems)
                                    {
                                        OutputLight outputLight = (SelectedOutput as OutputProximitySensor).OutputsToApply.FirstOrDefault(op => op.DeviceRef.Equals(item.ID));
                                        if (outputLight != null)
                                        {
                                            (SelectedOutput as OutputProximitySensor).OutputsToApply.Remove(outputLight);
                                        }
                                    }
                                    RaisePropertyChanged("");
                                }
                            }
                        }
                    }
                    catch (Exception _ex)
                    {
                        ErrorLog.Instance.Log("OutputSetupViewModel RemoveDeviceFromSensor: " + _ex);
                    }
                });
            }
        }

        /// <summary>
        /// Adds a new colour step, either to a light output passed as the argument or, when a
        /// Sensor is passed, to the current sensor item's output. The new DMXOutput is sized from
        /// the owning device's Channels and then becomes SelectedColor. When more than one output
        /// of the same type is selected, SyncOutputs copies the change to them.
        /// </summary>
        public RelayCommand<object> AddColor
        {
            get
            {
                return new RelayCommand<object>((obj) =>
                {
                    try
                    {
                        if (obj is Model.OutputLight)
                        {
                            // The device is looked up only to read its Channels. An OutputLight
                            // whose DeviceRef matches no shop device gets no new colour.
                            Device d = CurShop.DeviceCollection.FirstOrDefault(d2 => d2.ID.Equals((obj as Model.OutputLight).DeviceRef));
                            if (d != null)
                            {
                                (obj as Model.OutputLight).DMX.Add(new DMXOutput(d.Channels, false));
                                // The new selected colour is read from SelectedOutput, not from
                                // the argument. The two are the same object when the view passes
                                // the active output.
                                SelectedColor = (SelectedOutput as OutputLight).DMX.LastOrDefault();
                                if (SelectedOutputs.Count > 1)
                                {
                                    SyncOutputs();
                                }
                            }
                        }
                        else if (obj is Model.Sensor)
                        {
                            // The sensor branch ignores the passed Sensor apart from its type. It
                            // works on SelectedSensorOutput and sizes the new step from
                            // SelectedSensorItem's Channels.
                            if (SelectedSensorItem != null)
                            {
                                if (SelectedSensorOutput != null && SelectedSensorOutput is OutputLight)
                                {
                                    (SelectedSensorOutput as Model.OutputLight).DMX.Add(new DMXOutput(SelectedSensorItem.Channels, false));
                                    SelectedColor = (SelectedSensorOutput as OutputLight).DMX.LastOrDefault();
                                    if (SelectedSensorItems.Count > 1)
                                    {
                                        SyncOutputs();
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception _ex)
                    {
                        ErrorLog.Instance.Log("OutputSetupViewModel AddColor: " + _ex);
                    }
                });
            }
        }

        /// <summary>
        /// Removes the passed DMXOutput from the active light output, or from the active sensor
        /// output, and then selects the first remaining colour. When more than one output is
        /// selected, the change is synced to them.
        /// </summary>
        public RelayCommand<object> RemoveColor
        {
            get
            {
                return new RelayCommand<object>((o) =>
                {
                    try
                    {
                        if (o is Model.DMXOutput)
                        {
                            if (SelectedOutput != null)
                            {
                                if (SelectedOutput is OutputLight)
                                {
                                    // An output always keeps at least one colour. With a single
                                    // entry the removal is skipped, but for light outputs the sync
                                    // below still runs.
                                    if ((SelectedOutput as Model.OutputLight).DMX.Count > 1)
                                    {
                                        (SelectedOutput as Model.OutputLight).DMX.Remove(o as Model.DMXOutput);
                                        SelectedColor = (SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                    }
                                    if (SelectedOutputs.Count > 1)
                                    {
                                        SyncOutputs();
                                    }
                                }
                                else if (SelectedOutput is Sensor)
                                {
                                    if (SelectedSensorOutput != null)
                                    {
                                        if ((SelectedSensorOutput as Model.OutputLight).DMX.Count > 1)
                                        {
                                            (SelectedSensorOutput as Model.OutputLight).DMX.Remove(o as Model.DMXOutput);
                                            SelectedColor = (SelectedSensorOutput as OutputLight).DMX.FirstOrDefault();
                                            if (SelectedSensorItems.Count > 1)
                                            {
                                                SyncOutputs();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception _ex)
                    {
                        ErrorLog.Instance.Log("RemoveDeviceFromSensor RemoveColor: " + _ex);
                    }
                });
            }
        }

        /// <summary>
        /// Returns RelayCommand to move a color up in the selected output
        /// </summary>
        public RelayCommand MoveColorUp
        {
            // Swaps the colour at SelectedColorIndex with the one before it, using
            // ObservableCollection.Move so the list view sees a move rather than a reset. For
            // example, index 2 moves to 1. SelectedColorIndex itself is not changed here. Index 0
            // does nothing.
            get
            {
                return new RelayCommand(() =>
                {
                    if (SelectedColorIndex > 0)
                    {
                        if (SelectedOutput != null && SelectedOutput is OutputLight)
                        {
                            (SelectedOutput as OutputLight).DMX.Move(SelectedColorIndex, SelectedColorIndex - 1);
                            if (SelectedOutputs.Count > 1)
                            {
                                SyncOutputs();
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Returns RelayCommand to move a color down in the selected output
        /// </summary>
        public RelayCommand MoveColorDown
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // A value of -1 means no colour is selected, and then nothing moves.
                    if (SelectedColorIndex > -1)
                    {
                        if (SelectedOutput != null && SelectedOutput is OutputLight)
                        {
                            // The last colour cannot move down. With three colours and index 2,
                            // the test 3 < 3 fails.
                            if (SelectedColorIndex + 1 < (SelectedOutput as OutputLight).DMX.Count)
                            {
                                (SelectedOutput as OutputLight).DMX.Move(SelectedColorIndex, SelectedColorIndex + 1);
                                if (SelectedOutputs.Count > 1)
                                {
                                    SyncOutputs();
                                }
                            }
                        }
                    }
                });
            }
        }

        #endregion

        #region nextGroup


        /// <summary>
        /// Returns a RelayCommand to select the prev group item
        /// </summary>
        public RelayCommand PrevGroup
        {
            // Days is rebuilt on every read, so each call flattens the time tables again before
            // stepping. When nothing is selected, the first entry is chosen. When the first entry
            // is selected, the last one is chosen. Any failure is logged and the selection stays
            // as it was.
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        if (SelectedDaySplit == null)
                        {
                            SelectedDaySplit = Days.FirstOrDefault();   // set to first index
                        }
                        else
                        {
                            // IndexOf depends on Days returning the same DaySplit and DayGroup
                            // objects that the shop holds, which it does because it adds them
                            // directly.
                            if (Days.IndexOf(SelectedDaySplit) == 0)
                            {
                                SelectedDaySplit = Days.Last();   // set to last index
                            }
                            else
                                SelectedDaySplit = Days[Days.IndexOf(SelectedDaySplit) - 1];
                        }
                    }
                    catch (Exception _ex)
                    {
                        ErrorLog.Instance.Log("OutputSetupViewModel PrevGroup: " + _ex);

                    }
                });
            }
        }

        /// <summary>
        /// Returns a RelayCommand to select the next group option item
        /// </summary>
        public RelayCommand NextGroup
        {
            get
            {
                // Steps forward with modulo wrap-around. With an empty Days list and no selection,
                // SelectedDaySplit is set to null.
                return new RelayCommand(() =>
                {
                    try
                    {
                        if (SelectedDaySplit == null)
                        {
                            SelectedDaySplit = Days.FirstOrDefault();   // set to first index
                        }
                        else
                        {
                            // For example, with three entries, index 2 gives (2+1)%3, which is 0.
                            // An entry missing from the list gives IndexOf -1, which becomes 0,
                            // the first entry.
                            SelectedDaySplit = Days[(Days.IndexOf(SelectedDaySplit) + 1) % Days.Count];
                        }
                    }
                    catch (Exception _ex)
                    {
                        ErrorLog.Instance.Log("OutputSetupViewModel NextGroup: " + _ex);
                    }
                });
            }
        }
        #endregion

        /// <summary>
        /// Changing the device also recomputes SelectedOutput, because that getter looks up the new
        /// device's ID in the selected day. The setter raises both names at the end. Failures
        /// inside are logged, and the notifications are still raised.
        /// </summary>
        private Device selectedDevice;
        public Device SelectedDevice
        {
            get
            {
                return selectedDevice;
            }
            set
            {
                try
                {
                    // Choosing a device by hand ends any group selection. The SelectedGroup setter
                    // writes selectedDevice directly instead of calling this setter, so the two
                    // never call each other in a loop.
                    SelectedGroup = null;
                    selectedDevice = value;
                    if (value != null)
                    {
                        // The field is assigned before this line, so SelectedOutput already refers
                        // to the new device's output here.
                        if (value.HasDMX && SelectedOutput is OutputLight)
                        {
                            SelectedColor = (SelectedOutput as OutputLight).DMX.FirstOrDefault();
                        }
                        else if (!value.HasDMX && SelectedOutput is Sensor)
                        {
                            // For a device without DMX, such as a sensor, whose output is a
                            // Sensor, the sensor item is reset to the first shop device. Both
                            // sensor lists are reduced to that one item, so stepping starts from a
                            // known state.
                            SelectedSensorItem = CurShop.DeviceCollection.FirstOrDefault();
                            SelectedSensorItems.Clear();
                            SelectedSensorItems.Add(SelectedSensorItem);
                            StandbySensorItems.Clear();
                            StandbySensorItems.Add(SelectedSensorItem);
                        }

                        // Only RGB, White, QRSensor and ProxSensor swap the settings view. Any
                        // other type leaves the previous view in place.
                        switch (value.Type)
                        {
                            case DeviceType.RGB:
                                OutputSettingsContent = _rgbw;
                                break;
                            case DeviceType.White:
                                OutputSettingsContent = _white;
                                break;
                            case DeviceType.QRSensor:
                                OutputSettingsContent = _qrSensor;
                                break;
                            case DeviceType.ProxSensor:
                                OutputSettingsContent = _proximitySensor;
                                break;
                            default: break;
                        }
                    }
                }
                catch (Exception _ex)
                {
                    ErrorLog.Instance.Log("OutputSetupViewModel SelectedDevice: " + _ex);
                }
                RaisePropertyChanged("SelectedDevice");
                RaisePropertyChanged("SelectedOutput");
            }
        }

        /// <summary>
        /// Holds every device currently selected in the grid, of any type. NextDevice and
        /// PrevDevice step through this list, and ToggleIdentify acts on it.
        /// </summary>
        private ObservableCollection<Device> standbyDevices = new ObservableCollection<Device>();
        public ObservableCollection<Device> StandbyDevices
        {
            get
            {
                return standbyDevices;
            }
            set
            {
                standbyDevices = value;
                RaisePropertyChanged("StandbyDevices");
            }
        }

        /// <summary>
        /// Holds the subset of StandbyDevices that shares SelectedDevice's Type. SelectedOutputs
        /// and SyncOutputs use it to decide which outputs receive copied colours.
        /// </summary>
        private ObservableCollection<Device> selectedDevices = new ObservableCollection<Device>();
        public ObservableCollection<Device> SelectedDevices
        {
            get
            {
                return selectedDevices;
            }
            set
            {
                selectedDevices = value;
                RaisePropertyChanged("SelectedDevices");
            }
        }

        /// <summary>
        /// Set to true around programmatic rebuilds of the device and sensor lists. While it is
        /// true, the SelectionChanged commands ignore grid events.
        /// </summary>
        private bool AutoChanging { get; set; }
        /// <summary>
        /// Rebuilds both device lists from the SelectedItems of the DataGrid that raised the event.
        /// For example, with grid selection RGB a, White b and RGB c and with SelectedDevice a, the
        /// standby list is a, b and c, and the selected list is a and c.
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> DeviceSelectionChanged
        {
            get
            {
                return new RelayCommand<SelectionChangedEventArgs>((obj) =>
                {
                    try
                    {
                        if (obj != null && SelectedDevice != null && !AutoChanging)
                        {
                            SelectedDevices = new ObservableCollection<Device>();
                            StandbyDevices = new ObservableCollection<Device>();
                            // OriginalSource must be a DataGrid. Any other source makes the cast
                            // null, and the resulting exception is logged with the lists left
                            // empty.
                            foreach (Device d in (obj.OriginalSource as DataGrid).SelectedItems)
                            {
                                if (SelectedDevice.Type == d.Type)
                                {
                                    SelectedDevices.Add(d);
                                }
                                StandbyDevices.Add(d);
                            }
                        }
                    }
                    catch (Exception _ex)
                    {
                        ErrorLog.Instance.Log("OutputSetupViewModel DeviceSelectionChanged: " + _ex);
                    }
                });
            }
        }

        /// <summary>
        /// Uses the same rebuild as DeviceSelectionChanged, but for the sensor item grid. It is
        /// keyed on SelectedSensorItem's type and guarded by the same AutoChanging flag.
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> SensorItemsSelectionChanged
        {
            get
            {
                return new RelayCommand<SelectionChangedEventArgs>((obj) =>
                {
                    try
                    {
                        if (obj != null && SelectedSensorItem != null && !AutoChanging)
                        {
                            SelectedSensorItems = new ObservableCollection<Device>();
                            StandbySensorItems = new ObservableCollection<Device>();
                            foreach (Device d in (obj.OriginalSource as DataGrid).SelectedItems)
                            {
                                if (SelectedSensorItem.Type == d.Type)
                                {
                                    SelectedSensorItems.Add(d);
                                }
                                StandbySensorItems.Add(d);
                            }
                        }
                    }
                    catch (Exception _ex)
                    {
                        ErrorLog.Instance.Log("OutputSetupViewModel SensorItemsSelectionChanged: " + _ex);
                    }
                });
            }
        }

        private ObservableCollection<Device> standbySensorItems = new ObservableCollection<Device>();
        public ObservableCollection<Device> StandbySensorItems
        {
            get
            {
                return standbySensorItems;
            }
            set
            {
                standbySensorItems = value;
                RaisePropertyChanged("StandbySensorItems");
            }
        }

        private ObservableCollection<Device> selectedSensorItems = new ObservableCollection<Device>();
        public ObservableCollection<Device> SelectedSensorItems
        {
            get
            {
                return selectedSensorItems;
            }
            set
            {
                selectedSensorItems = value;
                RaisePropertyChanged("SelectedSensorItems");
            }
        }

        /// <summary>
        /// The sensor settings view changes only for RGB and White items. SelectedSensorOutput is
        /// raised because its getter looks up this item's ID.
        /// </summary>
        private Device selectedSensorItem;
        public Device SelectedSensorItem
        {
            get
            {
                return selectedSensorItem;
            }
            set
            {
                selectedSensorItem = value;
                if (value != null)
                {
                    // Other device types keep the previously shown sensor settings view.
                    switch (value.Type)
                    {
                        case DeviceType.RGB:
                            OutputSensorSettingsContent = _SensorRGBW;
                            break;
                        case DeviceType.White:
                            OutputSensorSettingsContent = _SensorWhite;
                            break;
                        default: break;
                    }
                }
                RaisePropertyChanged("SelectedSensorItem");
                RaisePropertyChanged("SelectedSensorOutput");
            }
        }

        public RelayCommand SetOutput
        {
            get
            {
                return new RelayCommand(() =>
                {
                });
            }
        }

        /// <summary>
        /// For QR sensor outputs, the lights to apply are stored per sales object. This selection
        /// decides where SelectedSensorOutput, SelectedSensorOutputs and the add and remove
        /// commands look.
        /// </summary>
        private QRSalesObject selectedSalesObject;
        public QRSalesObject SelectedSalesObject
        {
            get
            {
                return selectedSalesObject;
            }
            set
            {
                selectedSalesObject = value;
                RaisePropertyChanged("SelectedSalesObject");
            }
        }

        /// <summary>
        /// This is the DMX colour step being edited. Commands set it to the first or the last
        /// colour of the active output after a change.
        /// </summary>
        private DMXOutput selectedColor;
        public DMXOutput SelectedColor
        {
            get
            {
                return selectedColor;
            }
            set
            {
                selectedColor = value;
                RaisePropertyChanged("SelectedColor");
            }
        }

        /// <summary>
        /// Holds the position of the edited colour within the active output's DMX list. The move
        /// commands use it, and a value below zero lets SetOutputPopup pick the first colour.
        /// </summary>
        private int selectedColorIndex;
        public int SelectedColorIndex
        {
            get
            {
                return selectedColorIndex;
            }
            set
            {
                selectedColorIndex = value;
                RaisePropertyChanged("SelectedColorIndex");
            }
        }

        /// <summary>
        /// Flattens the shop's time splits, weeks and days into one list for stepping. Ungrouped
        /// days appear one by one, and grouped days collapse into their DayGroup, which is listed
        /// once. For example, d1 with no group and d2 and d3 in group G give d1 and G. A day whose
        /// GroupID matches no group is left out. Each read returns a new list.
        /// </summary>
        public List<iDay> Days
        {
            get
            {
                List<iDay> list = new List<iDay>();
                foreach (TimeSplit t in CurShop.TimeCollection)
                {
                    foreach (WeekSplit w in t.WeekCollection)
                    {
                        foreach (DaySplit day in w.DayCollection)
                        {
                            try
                            {
                                // A day without a GroupID value is listed as itself.
                                if (!day.GroupID.HasValue)
                                {
                                    list.Add(day);
                                }
                                else
                                {
                                    DayGroup g = CurShop.GroupCollection.FirstOrDefault(gr => gr.ID.Equals(day.GroupID));
                                    // The Contains check keeps a group that several days share to
                                    // a single entry, placed at its first day's position.
                                    if (g != null && !list.Contains(g))
                                    {
                                        list.Add(g);
                                    }
                                }
                            }
                            catch (Exception _ex)
                            {
                                ErrorLog.Instance.Log("OutputSetupViewModel Days: " + _ex);
                            }
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Gives the Output in the selected day whose DeviceRef equals SelectedDevice's ID. It is
        /// null when the day or the device is missing or when the day has no output for that
        /// device.
        /// </summary>
        public Output SelectedOutput
        {
            get
            {
                try
                {
                    if (SelectedDaySplit != null && SelectedDevice != null)
                    {
                        return SelectedDaySplit.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(SelectedDevice.ID));
                    }
                }
                catch (Exception _ex)
                {
                    ErrorLog.Instance.Log("OutputSetupViewModel SelectedOutput: " + _ex);
                }
                return null;
            }
            // The setter ignores the value. It only raises the change, so bindings re-read the
            // computed output.
            set
            {
                RaisePropertyChanged("SelectedOutput");
            }
        }

        /// <summary>
        /// Holds one entry per device in SelectedDevices, in the same order. An entry is null when
        /// that device has no output in the selected day, and SyncOutputs skips such entries.
        /// </summary>
        public ObservableCollection<Output> SelectedOutputs
        {
            get
            {
                ObservableCollection<Output> list = new ObservableCollection<Output>();
                try
                {
                    if (SelectedDaySplit != null)
                    {
                        if (SelectedDevices.Count > 0)
                        {
                            foreach (Device device in SelectedDevices)
                            {
                                // Each read creates a new collection, so adding items to the
                                // result changes nothing in the model.
                                list.Add(SelectedDaySplit.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID)));
                            }
                        }
                    }
                }
                catch (Exception _ex)
                {
                    ErrorLog.Instance.Log("OutputSetupViewModel SelectedOutputs: " + _ex);
                }
                return list;
            }
            set
            {
                RaisePropertyChanged("SelectedOutputs");
            }
        }

        /// <summary>
        /// Holds the OutputLight entries of the selected sensor items. A proximity output is
        /// checked first, and then a QR output with a selected sales object. Entries can be null
        /// for items without an OutputLight.
        /// </summary>
        public ObservableCollection<Output> SelectedSensorOutputs
        {
            get
            {
                ObservableCollection<Output> list = new ObservableCollection<Output>();
                try
                {
                    if (this.SelectedSensorItems.Count > 0 && SelectedOutput is OutputProximitySensor)
                    {
                        foreach (Device device in this.SelectedSensorItems)
                        {
                            list.Add((SelectedOutput as OutputProximitySensor).OutputsToApply.FirstOrDefault(o => o.DeviceRef.Equals(device.ID)));
                        }
                    }
                    else if (SelectedSalesObject != null && this.SelectedSensorItems.Count > 0 && SelectedOutput is OutputQRSensor)
                    {
                        foreach (Device device in this.SelectedSensorItems)
                        {
                            list.Add(SelectedSalesObject.OutputsToApply.FirstOrDefault(o => o.DeviceRef.Equals(device.ID)));
                        }
                    }
                }
                catch (Exception _ex)
                {
                    ErrorLog.Instance.Log("OutputSetupViewModel SelectedSensorOutputs: " + _ex);
                }
                return list;
            }
            set
            {
                RaisePropertyChanged("SelectedSensorOutputs");
            }
        }

        /// <summary>
        /// Gives the OutputLight for SelectedSensorItem inside the active sensor output. For a QR
        /// output it is looked up in the selected sales object, and for a proximity output in the
        /// output itself. It is null when neither case applies.
        /// </summary>
        public Output SelectedSensorOutput
        {
            get
            {
                try
                {
                    if (SelectedSensorItem != null && SelectedOutput != null)
                    {
                        // A QR output with no sales object selected falls through to null.
                        if (SelectedOutput is OutputQRSensor && SelectedSalesObject != null)
                        {
                            return SelectedSalesObject.OutputsToApply.FirstOrDefault(o => o.DeviceRef.Equals(SelectedSensorItem.ID));
                        }
                        else if (SelectedOutput is OutputProximitySensor)
                        {
                            return (SelectedOutput as OutputProximitySensor).OutputsToApply.FirstOrDefault(o => o.DeviceRef.Equals(SelectedSensorItem.ID));
                        }
                    }
                }
                catch (Exception _ex)
                {
                    ErrorLog.Instance.Log("OutputSetupViewModel SelectedOutputs: " + _ex);
                }
                return null;
            }
            set
            {
                RaisePropertyChanged("SelectedOutput");
            }
        }

        /// <summary>
        /// The steps run in this order. First, auto-preview gets the resolved DaySplit. Then the
        /// field is set, the device setter runs again for the new day, and the sensor item is
        /// reset. Because the device setter clears SelectedGroup, changing the day also ends any
        /// group selection.
        /// </summary>
        private iDay selectedDaySplit;
        public iDay SelectedDaySplit
        {
            get
            {
                return selectedDaySplit;
            }
            set
            {
                // This runs before the field is written, using the incoming value, so the preview
                // follows the new day immediately.
                if (AutoPreview)
                {
                    CurSettings.AutoPreview = GetDaySplit(value);
                }
                selectedDaySplit = value;
                if (SelectedDevice != null)
                {
                    // Assigning the property to itself runs the SelectedDevice setter again. The
                    // colour and settings view are then recomputed against the output of the new
                    // day.
                    SelectedDevice = SelectedDevice;
                }
                else
                {
                    SelectedDevice = CurShop.DeviceCollection.FirstOrDefault();
                }
                // The sensor item always returns to the first shop device when the day changes,
                // even if a different one was selected before.
                SelectedSensorItem = CurShop.DeviceCollection.FirstOrDefault();
                RaisePropertyChanged("SelectedDaySplit");
                RaisePropertyChanged("SelectedOutput");
            }
        }

        /// <summary>
        /// When turned on, the current day, resolved to a DaySplit, is pushed into
        /// Settings.AutoPreview. When turned off, it is cleared to null. While it is on, every
        /// later day change pushes the new day in the SelectedDaySplit setter.
        /// </summary>
        private bool autoPreview;
        public bool AutoPreview
        {
            get
            {
                return autoPreview;
            }
            set
            {
                if (value)
                {
                    CurSettings.AutoPreview = GetDaySplit(SelectedDaySplit);
                }
                else
                {
                    CurSettings.AutoPreview = null;
                }
                autoPreview = value;
                RaisePropertyChanged("AutoPreview");
            }
        }

        /// <summary>
        /// Creates a new sales object on a Sensor output
        /// </summary>
        public RelayCommand CreateSalesObject
        {
            // Appends an empty sales object to the active QR output and selects it, so the
            // following edits apply to the new object.
            get
            {
                return new RelayCommand(() =>
                {
                    if (SelectedOutput != null && SelectedOutput is OutputQRSensor)
                    {
                        (SelectedOutput as OutputQRSensor).QRSalesObjects.Add(new QRSalesObject());
                        SelectedSalesObject = (SelectedOutput as OutputQRSensor).QRSalesObjects.LastOrDefault();
                    }
                });
            }
        }

        /// <summary>
        /// Deletes the selected sales object from the active sensor output
        /// </summary>
        public RelayCommand DeleteSalesObject
        {
            // After the selected sales object is removed, the first remaining one is selected, or
            // null when the list is now empty.
            get
            {
                return new RelayCommand(() =>
                {
                    if (SelectedSalesObject != null && SelectedOutput != null && SelectedOutput is OutputQRSensor)
                    {
                        (SelectedOutput as OutputQRSensor).QRSalesObjects.Remove(SelectedSalesObject);
                        SelectedSalesObject = (SelectedOutput as OutputQRSensor).QRSalesObjects.FirstOrDefault();
                    }
                });
            }
        }

        /// <summary>
        /// Init runs before the messenger registration, so messages sent during Init are not
        /// received here.
        /// </summary>
        public OutputSetupViewModel()
        {
            Init();
            // The SyncSelectedDevices message triggers SyncOutputs, but only while a device output
            // is selected. Other message values are ignored.
            Messenger.Default.Register<GenericMessage<Messages>>(this, (m) =>
            {
                if (m.Content == Messages.SyncSelectedDevices)
                {
                    if (SelectedOutput != null)
                    {
                        SyncOutputs();
                    }
                }
            });
        }

        /// <summary>
        /// Syncs the active DMXOutput to all other selected outputs and sensor outputs
        /// </summary>
        private void SyncOutputs()
        {
            // Spreads the active output's DMX list and cycle time to every other selected output
            // through UpdateDMX and UpdateCycleTime. The same is then done for sensor outputs.
            // Entries are compared by ID, so the active output is not updated from itself. Any
            // exception is logged and stops the rest of the sync.
            try
            {
                #region Output
                if (SelectedOutput is OutputLight)
                {                    
                    // Null entries from devices without an output in this day are skipped. Outputs
                    // that are not OutputLight are skipped by the type check below.
                    foreach (Output op in SelectedOutputs.Where(o => o != null && !o.ID.Equals(SelectedOutput.ID)))
                    {
                        if (op is OutputLight)
                        {
                            (op as OutputLight).UpdateDMX((SelectedOutput as OutputLight).DMX);
                            (op as OutputLight).UpdateCycleTime((SelectedOutput as OutputLight).CycleTime);
                        }
                    }
                }
                #endregion
                #region Sensoroutput
                // The sensor half runs on its own, whenever a sensor output is active.
                if(SelectedSensorOutput != null)
                {
                    foreach (Output op in SelectedSensorOutputs.Where(o => o != null && !o.ID.Equals(SelectedSensorOutput.ID)))
                    {
                        (op as OutputLight).UpdateDMX((SelectedSensorOutput as OutputLight).DMX);
                        (op as OutputLight).UpdateCycleTime((SelectedSensorOutput as OutputLight).CycleTime);
                    }
                }
                #endregion
            }
            catch (Exception _ex)
            {
                ErrorLog.Instance.Log("OutputSetupViewModel SyncOutputs: " + _ex);
            }
        }

        /// <summary>
        /// Turns the selected iDay into a concrete DaySplit. A DaySplit is returned as it is. A
        /// DayGroup resolves to the first day in time, week and day order that carries its ID. The
        /// result is null when nothing is selected or when no day matches.
        /// </summary>
        public DaySplit SetSelectedDay()
        {
            if (SelectedDaySplit != null)
            {
                if (SelectedDaySplit is DaySplit)
                {
                    return SelectedDaySplit as DaySplit;
                }
                else if (SelectedDaySplit is DayGroup)
                {
                    foreach (TimeSplit t in Settings.Instance.CurrentShop.TimeCollection)
                    {
                        foreach (WeekSplit w in t.WeekCollection)
                        {
                            foreach (DaySplit day in w.DayCollection)
                            {
                                if (day.GroupID.Equals((SelectedDaySplit as DayGroup).ID))
                                {
                                    return day;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Selecting a group selects its members. The first member found in the shop becomes the
        /// current device, written to the field directly, which skips the device setter's view swap
        /// and group clearing. StandbyDevices then gets every member found, and SelectedDevices
        /// only the members of that device's type.
        /// </summary>
        private DeviceGroup selectedGroup;
        public DeviceGroup SelectedGroup
        {
            get
            {
                return selectedGroup;
            }
            set
            {
                selectedGroup = value;
                if (value != null)
                {
                    // AutoChanging keeps grid selection events from rebuilding the lists while
                    // they are filled here.
                    AutoChanging = true;
                    SelectedDevices = new ObservableCollection<Device>();
                    StandbyDevices = new ObservableCollection<Device>();
                    // IDs in the group that match no shop device are skipped. When none match, the
                    // current device is kept.
                    Guid firstGuid = value.Devices.FirstOrDefault(g => CurShop.DeviceCollection.Any(d => d.ID.Equals(g)));
                    if (firstGuid != Guid.Empty)
                    {
                        selectedDevice = CurShop.DeviceCollection.FirstOrDefault(d => d.ID.Equals(firstGuid));
                        RaisePropertyChanged("SelectedDevice");
                    }
                    // For example, with members RGB a, White b and RGB c, a becomes current,
                    // StandbyDevices is a, b and c, and SelectedDevices is a and c.
                    foreach (Guid deviceId in value.Devices)
                    {
                        Device d = CurShop.DeviceCollection.FirstOrDefault(device => device.ID.Equals(deviceId));
                        if (d != null)
                        {
                            StandbyDevices.Add(d);
                            if (d.Type == SelectedDevice.Type)
                            {
                                SelectedDevices.Add(d);
                            }
                        }
                    }
                    AutoChanging = false;
                }
                RaisePropertyChanged("SelectedGroup");
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Closes all popups, picks the day active now, refreshes auto-preview, and selects the
        /// first shop device. The AutoPreview branch only does something while the flag is on, and
        /// the flag starts off.
        /// </summary>
        public void Init()
        {
            SetOutputPopup = false;
            SetSensorOutputPopup = false;
            SelectDeviceToQROutputPopup = false;
            // The SelectedDaySplit setter already selects a device. The assignment below then
            // forces the first shop device.
            SelectedDaySplit = GetCurDay();
            if (AutoPreview)
            {
                CurSettings.AutoPreview = GetDaySplit(SelectedDaySplit);
            }
            SelectedDevice = CurShop.DeviceCollection.FirstOrDefault();
        }

        /// <summary>
        /// Returns the current iDay.
        /// </summary>
        private iDay GetCurDay()
        {
            // Finds the time split that covers today. The splits are sorted by StartDate. The
            // first split that starts after a date built from today's month and day is found, and
            // the one before it is used. If the earliest split already starts later, the last
            // split is used. If none starts later, the last split is used as well. An empty
            // collection or any exception gives null.
            try
            {
                // For example, with splits A, B and C in start order and the comparison date
                // between the starts of B and C, the loop stops at C and returns the day of B.
                List<TimeSplit> dates = CurShop.TimeCollection.OrderBy(t => t.StartDate).ToList();
                foreach (TimeSplit t in dates)
                {
                    // IndexOf is used to find the position. The list comes from ToList, so each
                    // entry is found at its own place unless two entries are equal.
                    if (t.StartDate > new DateTime(2016, DateTime.Now.Month, DateTime.Now.Day))
                    {
                        if (dates.IndexOf(t) - 1 < 0)
                        {
                            return GetDaySplit(dates.Last().WeekCollection);
                        }

                        return GetDaySplit(dates[dates.IndexOf(t) - 1].WeekCollection);
                    }
                    //in case it is the last one
                    if (dates.IndexOf(t) == dates.Count - 1)
                    {
                        // This is reached when no split starts after the comparison date, so the
                        // last split still applies.
                        return GetDaySplit(dates.Last().WeekCollection);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the current daysplit/daygroup from a collection of weeks.
        /// </summary>
        /// <param name="weeks">IEnumerable list of weeks, preferable of one entire lap.</param>
        /// <returns></returns>
        private iDay GetDaySplit(ObservableCollection<WeekSplit> weeks)
        {
            // Scans the weeks in order. For the first week whose WeekDays flag for today is set,
            // it picks the day split that started most recently. If the earliest split has not
            // started yet, the last one is used, wrapping across midnight. The result passes
            // through CheckIfGrouped.
            try
            {
                foreach (WeekSplit w in weeks)
                {
                    // WeekDays is indexed by DayOfWeek, which counts Sunday as 0 and Saturday as
                    // 6. An active week with an empty DayCollection falls through to the next
                    // week.
                    if (w.WeekDays[(int)DateTime.Now.DayOfWeek])
                    {
                        // For example, with splits at 06:00, 12:00 and 18:00, a current time of
                        // 13:30 gives 12:00, and 05:00 gives 18:00.
                        List<DaySplit> dates = w.DayCollection.OrderBy(d => d.StartTime).ToList();
                        foreach (DaySplit d in dates)
                        {
                            // The time is built from the hour, minute and second of now, so
                            // fractions of a second are dropped.
                            if (d.StartTime > new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second))
                            {
                                if (dates.IndexOf(d) - 1 < 0)
                                {
                                    return CheckIfGrouped(dates.Last());
                                }
                                return CheckIfGrouped(dates[dates.IndexOf(d) - 1]);
                            }

                            if (dates.IndexOf(d) == dates.Count - 1)
                            {
                                return CheckIfGrouped(dates.Last());
                            }
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                ErrorLog.Instance.Log("OutputController GetDaySplit: " + _ex);
            }

            // When no week applies today, the result is a new empty DaySplit rather than null.
            return new DaySplit();
        }

        /// <summary>
        /// Returns either a DayGroup or the same iDay depending on if the DayGroup list contains one.
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        private iDay CheckIfGrouped(DaySplit day)
        {
            // Gives the DayGroup named by the day's GroupID when that group exists. Otherwise it
            // gives the day itself, including for an ID that matches no group.
            try
            {
                if (day.GroupID != null)
                {
                    DayGroup g = CurShop.GroupCollection.FirstOrDefault(gr => gr.ID.Equals(day.GroupID));
                    if (g != null)
                        return g;
                    else
                        return day;
                }
            }
            catch (Exception _ex)
            {
                ErrorLog.Instance.Log("OutputController CheckIfGrouped: " + _ex);
            }
            return day;
        }

        /// <summary>
        /// Resolves an iDay to a DaySplit in the same way as SetSelectedDay, but for any argument.
        /// A null argument, an unmatched group, or an exception gives null.
        /// </summary>
        private DaySplit GetDaySplit(iDay _iDay)
        {
            try
            {
                if (_iDay is DaySplit)
                {
                    return _iDay as DaySplit;
                }
                else if (_iDay is DayGroup)
                {
                    foreach (TimeSplit t in Settings.Instance.CurrentShop.TimeCollection)
                    {
                        foreach (WeekSplit w in t.WeekCollection)
                        {
                            foreach (DaySplit d in w.DayCollection)
                            {
                                if (d.GroupID.Equals((_iDay as DayGroup).ID))
                                {
                                    return d;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        #endregion Functions
    }
}
