/*
 * Drives an editing view for device outputs in the current shop. A DataGrid selection fills
 * StandbyDevices with DMX-capable devices and SelectedDevices with devices of the same Type as
 * SelectedDevice. Commands then enable outputs, step between devices and edit the list of DMX
 * color steps. Per-device LocalLightOutput entries are found by DeviceRef, mostly in
 * Settings.Instance.LastDay. The enable and clear commands instead resolve a day through
 * GetCurDay, GetDaySplit and CheckIfGrouped, which walk the shop schedule by today's date, weekday
 * and clock time. Edits are copied to other standby devices by SyncOutputs, and AutoChanging lets
 * NextDevice and PrevDevice rewrite the selection without DeviceSelectionChanged rebuilding it.
 */
namespace SelneTra.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;

    using LogHandler;

    using Model;

    using SelneTra.PartialView.Outputs;

    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// The default view model.
    /// </summary>
    public class DefaultViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// The _rgbw.
        /// </summary>
        private readonly RGBW _rgbw = new RGBW();

        /// <summary>
        /// The _white.
        /// </summary>
        private readonly White _white = new White();

        /// <summary>
        /// The _white tuneable.
        /// </summary>
        private readonly WhiteTuneable _whiteTuneable = new WhiteTuneable();

        /// <summary>
        /// The _proximity sensor.
        /// </summary>
        private readonly ProximitySensor _proximitySensor = new ProximitySensor();

        /// <summary>
        /// The _QR sensor.
        /// </summary>
        private readonly QRSensor _qrSensor = new QRSensor();

        /// <summary>
        /// The standby devices.
        /// </summary>
        private ObservableCollection<Device> standbyDevices = new ObservableCollection<Device>();

        /// <summary>
        /// The selected devices.
        /// </summary>
        private ObservableCollection<Device> selectedDevices = new ObservableCollection<Device>();

        /// <summary>
        /// The output settings content.
        /// </summary>
        private UserControl outputSettingsContent;

        /// <summary>
        /// The selected device.
        /// </summary>
        private Device selectedDevice;

        /// <summary>
        /// The selected color.
        /// </summary>
        private DMXOutput selectedColor;

        /// <summary>
        /// The selected color index.
        /// </summary>
        private int selectedColorIndex;

        /// <summary>
        /// The set output popup.
        /// </summary>
        private bool setOutputPopup;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultViewModel"/> class.
        /// </summary>
        public DefaultViewModel()
        {
            // The view model subscribes to the default messenger with itself as recipient for the
            // lifetime of the instance.
            Messenger.Default.Register<GenericMessage<Messages>>(
                this, 
                m =>
                    {
                        // Only SyncLocalDevices is acted on; every other Messages value reaching
                        // this handler is ignored.
                        if (m.Content == Messages.SyncLocalDevices)
                        {
                            // Copies the selected output's settings to the other standby devices,
                            // as done after a color step is moved.
                            this.SyncOutputs();
                        }
                    });
        }

        /// <summary>
        ///     Gets the current settings.
        /// </summary>
        public Settings CurSettings => Settings.Instance;

        /// <summary>
        /// Gets the current shop.
        /// </summary>
        public Shop CurShop => Settings.Instance.CurrentShop;

        /// <summary>
        ///     Gets the OutputController setup command.
        /// </summary>
        public RelayCommand Setup => new RelayCommand(() => { Messenger.Default.Send(new GenericMessage<Messages>(Messages.SetupWindow)); });

        /// <summary>
        /// Gets the set output command.
        /// </summary>
        public RelayCommand SetOutput => new RelayCommand(()
                                                              =>
                                                              {
                                                                  // The day is resolved from the schedule, so it can
                                                                  // be a DaySplit or a DayGroup found by
                                                                  // CheckIfGrouped. When nothing matches, a new
                                                                  // DaySplit is returned.
                                                                  iDay curDay = this.GetCurDay();
                                                                  foreach (Device device in this.StandbyDevices)
                                                                  {
                                                                      // Each standby device falls into one of three cases.
                                                                      // If it has no local entry but a shared OutputLight
                                                                      // exists, an enabled LocalLightOutput copy is added.
                                                                      // If a local entry exists, it is only re-enabled. A
                                                                      // shared output that is not an OutputLight, or no
                                                                      // output at all, leaves the device untouched.
                                                                      LocalLightOutput curOutput =
                                                                          curDay.LocalOutputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID));
                                                                      Output output =
                                                                          curDay.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID));

                                                                      // The first else pairs with the inner OutputLight
                                                                      // test and the second with the outer null test, so
                                                                      // continue fires only for shared outputs that are
                                                                      // not lights.
                                                                      if (curOutput == null && output != null)
                                                                          if (output is OutputLight)
                                                                              curDay.LocalOutputs.Add(new LocalLightOutput(output as OutputLight) { Enabled = true });
                                                                          else
                                                                              continue;
                                                                      else if (curOutput != null)
                                                                          curOutput.Enabled = true;
                                                                  }

                                                                  // The color editor then shows the first DMX step of
                                                                  // the selected output. SelectedOutput reads LastDay,
                                                                  // not the curDay used above, and yields the default
                                                                  // value when its step list is empty.
                                                                  if (this.SelectedOutput != null)
                                                                      this.SelectedColor =
                                                                          (this.SelectedOutput as LocalLightOutput).DMX
                                                                          .FirstOrDefault();
                                                              });

        /// <summary>
        /// Gets the clear override command.
        /// </summary>
        public RelayCommand ClearOverride => new RelayCommand(() => { this.CurSettings.ForcedOutput = null; });

        /// <summary>
        /// Gets the grid quicker command.
        /// </summary>
        public RelayCommand GridQuicker => new RelayCommand(() =>
                                                            {
                                                                // Runs the same enabling pass as SetOutput; the only
                                                                // difference is that the set-output popup opens at
                                                                // the end.
                                                                iDay curDay = this.GetCurDay();
                                                                foreach (Device device in this.StandbyDevices)
                                                                {
                                                                    LocalLightOutput curOutput =
                                                                        curDay.LocalOutputs.FirstOrDefault(
                                                                            o => o.DeviceRef.Equals(device.ID));
                                                                    Output output =
                                                                        curDay.Outputs.FirstOrDefault(
                                                                            o => o.DeviceRef.Equals(device.ID));

                                                                    // As in SetOutput, a non-light shared output skips
                                                                    // the device, and an existing local entry is only
                                                                    // re-enabled.
                                                                    if (curOutput == null && output != null)
                                                                        if (output is OutputLight)
                                                                            curDay.LocalOutputs.Add(new LocalLightOutput(output as OutputLight) { Enabled = true });
                                                                        else
                                                                            continue;
                                                                    else if (curOutput != null)
                                                                        curOutput.Enabled = true;
                                                                }

                                                                // Resetting the color first means the popup opens on
                                                                // the first step of the selected output.
                                                                if (this.SelectedOutput != null)
                                                                    this.SelectedColor =
                                                                        (this.SelectedOutput as LocalLightOutput).DMX.FirstOrDefault();

                                                                // Raising this last means the popup shows outputs
                                                                // that are already enabled and a color that is
                                                                // already chosen.
                                                                this.SetOutputPopup = true;
                                                            });

        /// <summary>
        /// Gets the clear quickie command.
        /// </summary>
        public RelayCommand ClearQuickie => new RelayCommand(() =>
                                                                 {
                                                                     // The whole pass is guarded, so one failing device
                                                                     // stops the loop. Devices handled before it keep
                                                                     // their reset flags.
                                                                     try
                                                                     {
                                                                         // Uses the same schedule lookup as SetOutput, so it
                                                                         // disables the entries that the enable commands
                                                                         // turned on.
                                                                         iDay curDay = this.GetCurDay();

                                                                         // Walks every device of the shop, not only the
                                                                         // standby ones, so the reset covers the whole shop.
                                                                         foreach (
                                                                             Device device in
                                                                                 Settings.Instance.CurrentShop
                                                                                     .DeviceCollection)
                                                                         {
                                                                             // Devices with no local entry on the resolved day
                                                                             // only get their device flags reset below.
                                                                             LocalLightOutput output =
                                                                                 curDay.LocalOutputs.FirstOrDefault(
                                                                                     o => o.DeviceRef.Equals(device.ID));

                                                                             // Identify mode is switched off and the device
                                                                             // itself is enabled, while its local output override
                                                                             // is disabled.
                                                                             device.Identifying = false;
                                                                             device.Enabled = true;
                                                                                 // Ensure all devices are enabled.

                                                                             if (output != null)
                                                                                 output.Enabled = false;
                                                                         }
                                                                     }
                                                                     catch (Exception ex)
                                                                     {
                                                                         // The error is logged and not rethrown, so the
                                                                         // command returns normally to the view.
                                                                         ErrorLog.Instance.Log("DefaultViewModel ClearQuickie: " + ex);
                                                                     }
                                                                 });

        /// <summary>
        /// Gets or sets the output settings content.
        /// </summary>
        public UserControl OutputSettingsContent
        {
            get
            {
                // Holds one of the panel instances created with the view model, as chosen by the
                // SelectedDevice setter.
                return this.outputSettingsContent;
            }

            set
            {
                // The notification lets the view swap the bound panel whenever the device type
                // changes.
                this.outputSettingsContent = value;
                this.RaisePropertyChanged("OutputSettingsContent");
            }
        }

        /// <summary>
        /// Gets the days.
        /// </summary>
        public List<iDay> Days
        {
            get
            {
                // The list is built anew on each read, so changes to it never reach the shop.
                List<iDay> result = new List<iDay>();
                try
                {
                    // Flattens time splits, weeks and days in stored order.
                    foreach (TimeSplit ts in this.CurSettings.CurrentShop.TimeCollection)
                    {
                        foreach (WeekSplit ws in ts.WeekCollection)
                        {
                            foreach (DaySplit day in ws.DayCollection)
                            {
                                // Ungrouped days are listed one by one.
                                if (!day.GroupID.HasValue)
                                {
                                    result.Add(day);
                                }
                                else
                                {
                                    // A grouped day is replaced by its DayGroup. If the GroupID
                                    // matches no group, that day adds nothing.
                                    DayGroup gr =
                                        this.CurSettings.CurrentShop.GroupCollection.FirstOrDefault(
                                            g => g.ID.Equals(day.GroupID));
                                    // The Contains check keeps a group shared by several days,
                                    // even across weeks, from appearing twice. For example, day A
                                    // with no group and days B and C in group G give [A, G].
                                    if (gr != null && !result.Contains(gr))
                                    {
                                        result.Add(gr);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After an error, the partial list built so far is still returned.
                    ErrorLog.Instance.Log("DefaultViewModel Days: " + ex);
                }

                return result;
            }
        }

        /// <summary>
        /// The toggle enable.
        /// </summary>
        public RelayCommand ToggleEnable => new RelayCommand(() =>
                                                                 {
                                                                     // Each device flips on its own, so a mixed set stays
                                                                     // mixed. For example, enabled A and disabled B
                                                                     // become disabled A and enabled B.
                                                                     foreach (Device d in this.StandbyDevices)
                                                                     {
                                                                         d.Enabled = !d.Enabled;
                                                                     }
                                                                 });

        /// <summary>
        /// The toggle identify.
        /// </summary>
        public RelayCommand ToggleIdentify => new RelayCommand(() =>
                                                                   {
                                                                       // Applies the same per-device flip to identify mode,
                                                                       // across StandbyDevices only.
                                                                       foreach (Device d in this.StandbyDevices)
                                                                       {
                                                                           d.Identifying = !d.Identifying;
                                                                       }
                                                                   });

        /// <summary>
        /// Gets or sets a value indicating whether auto changing.
        /// </summary>
        private bool AutoChanging { get; set; }

        /// <summary>
        /// Gets the device selection changed.
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> DeviceSelectionChanged => new RelayCommand<SelectionChangedEventArgs>(
            obj =>
            {
                // A grid event whose source is not a DataGrid of Devices throws inside this block,
                // and the error is logged.
                try
                {
                    // The rebuild is skipped while AutoChanging is set, so selections written by
                    // NextDevice and PrevDevice are not overwritten from the grid. It also waits
                    // until a SelectedDevice exists, because the filters below compare against it.
                    if (obj != null && this.SelectedDevice != null && !this.AutoChanging)
                    {
                        // New instances replace the old ones instead of being cleared, so the
                        // setters raise change notifications for the views bound to them.
                        this.SelectedDevices = new ObservableCollection<Device>();
                        this.StandbyDevices = new ObservableCollection<Device>();
                        foreach (object o in (obj.OriginalSource as DataGrid).SelectedItems)
                        {
                            // SelectedDevices keeps only items that share SelectedDevice's Type,
                            // so multi-edits apply only to like devices.
                            if (this.SelectedDevice.Type == (o as Device).Type)
                            {
                                this.SelectedDevices.Add(o as Device);
                            }

                            // StandbyDevices takes every DMX-capable item of any type and stays
                            // empty when SelectedDevice has no DMX. For example, with a DMX RGB
                            // device selected and the grid holding that RGB and a DMX White,
                            // SelectedDevices gets the RGB and StandbyDevices gets both.
                            if (this.SelectedDevice.HasDMX && (o as Device).HasDMX)
                            {
                                this.StandbyDevices.Add(o as Device);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Log("RemoveDeviceFromSensor SelectedDevice: " + ex);
                }
            });

        /// <summary>
        /// Gets or sets the selected device.
        /// </summary>
        public Device SelectedDevice
        {
            get
            {
                return this.selectedDevice;
            }

            set
            {
                try
                {
                    // The field is stored before anything else, because SelectedOutput, read just
                    // below, looks up the output by it.
                    this.selectedDevice = value;
                    if (value != null)
                    {
                        // Moving to a DMX device resets the color editor to the first step of that
                        // device's output.
                        if (value.HasDMX && this.SelectedOutput is LocalLightOutput)
                        {
                            this.SelectedColor =
                                (this.SelectedOutput as LocalLightOutput).DMX.FirstOrDefault();
                        }

                        // Picks the settings panel for the device type, reusing the same panel
                        // instance each time that type comes up. A type without a case, or a null
                        // device, leaves the panel that is already shown.
                        switch (value.Type)
                        {
                            case DeviceType.ProxSensor:
                                this.OutputSettingsContent = this._proximitySensor;
                                break;
                            case DeviceType.QRSensor:
                                this.OutputSettingsContent = this._qrSensor;
                                break;
                            case DeviceType.RGB:
                                this.OutputSettingsContent = this._rgbw;
                                break;
                            case DeviceType.White:
                                this.OutputSettingsContent = this._white;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Log("RemoveDeviceFromSensor SelectedDevice: " + ex);
                }

                // Both notifications are raised even after a logged error. SelectedOutput is
                // included because its value is derived from the selected device.
                this.RaisePropertyChanged("SelectedDevice");
                this.RaisePropertyChanged("SelectedOutput");
            }
        }

        /// <summary>
        /// Gets or sets the standby devices.
        /// </summary>
        public ObservableCollection<Device> StandbyDevices
        {
            get
            {
                return this.standbyDevices;
            }

            set
            {
                // DeviceSelectionChanged replaces this collection wholesale, so bindings depend on
                // this notification rather than on collection-change events.
                this.standbyDevices = value;
                this.RaisePropertyChanged("StandbyDevices");
            }
        }

        /// <summary>
        /// Gets or sets the selected devices.
        /// </summary>
        public ObservableCollection<Device> SelectedDevices
        {
            get
            {
                return this.selectedDevices;
            }

            set
            {
                // Also replaced wholesale, by DeviceSelectionChanged, NextDevice and PrevDevice.
                this.selectedDevices = value;
                this.RaisePropertyChanged("SelectedDevices");
            }
        }

        /// <summary>
        /// Gets or sets the selected output.
        /// </summary>
        public Output SelectedOutput
        {
            get
            {
                try
                {
                    // With no selected device, the getter returns null.
                    if (this.SelectedDevice != null)
                    {
                        // The lookup uses Settings.Instance.LastDay, not the day chosen by
                        // GetCurDay.
                        LocalLightOutput curOutput =
                            this.CurSettings.LastDay.LocalOutputs.FirstOrDefault(
                                o => o.DeviceRef.Equals(this.SelectedDevice.ID));
                        Output output =
                            this.CurSettings.LastDay.Outputs.FirstOrDefault(
                                o => o.DeviceRef.Equals(this.SelectedDevice.ID));

                        // Reading this property can add a LocalLightOutput built from the shared
                        // output when the device has none yet, so the first read changes the day.
                        // The new entry is not marked Enabled, unlike those added by SetOutput.
                        if (curOutput == null && output != null)
                            this.CurSettings.LastDay.LocalOutputs.Add(new LocalLightOutput(output as OutputLight));

                        // The search runs again so that the entry just added is the one returned.
                        // It is null when the device has neither a local nor a shared output.
                        return
                            this.CurSettings.LastDay.LocalOutputs.FirstOrDefault(
                                o => o.DeviceRef.Equals(this.SelectedDevice.ID));
                    }
                }
                catch (Exception ex)
                {
                    // Any error is logged, and the getter falls through to return null.
                    ErrorLog.Instance.Log("RemoveDeviceFromSensor SelectedOutput: " + ex);
                }

                return null;
            }

            set
            {
                // The assigned value is discarded; assigning anything only raises the notification
                // so bindings read the getter again.
                this.RaisePropertyChanged("SelectedOutput");
            }
        }

        /// <summary>
        /// Gets or sets the selected outputs.
        /// </summary>
        public ObservableCollection<Output> SelectedOutputs
        {
            get
            {
                // A fresh collection is built on each read, so adding to it changes nothing that
                // is stored.
                ObservableCollection<Output> result = new ObservableCollection<Output>();
                try
                {
                    // With no selected devices, an empty collection is returned.
                    if (this.SelectedDevices.Count > 0)
                    {
                        // Adds one entry per selected device in the same order, which may be null
                        // where a device has no local output in LastDay. Count therefore equals
                        // SelectedDevices.Count, which the color commands use to detect
                        // multi-selection. Unlike SelectedOutput, this never creates missing
                        // entries.
                        foreach (Device d in this.SelectedDevices)
                        {
                            result.Add(this.CurSettings.LastDay.LocalOutputs.FirstOrDefault(o => o.DeviceRef.Equals(d.ID)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Log("RemoveDeviceFromSensor SelectedOutputs: " + ex);
                }

                return result;
            }

            set
            {
                // As with SelectedOutput, the value is ignored and only the notification fires.
                this.RaisePropertyChanged("SelectedOutputs");
            }
        }

        /// <summary>
        /// Gets or sets the selected color.
        /// </summary>
        public DMXOutput SelectedColor
        {
            get
            {
                return this.selectedColor;
            }

            set
            {
                // RefreshOutputPreview raises this same notification without assigning, so the
                // preview can re-read a step that was edited in place.
                this.selectedColor = value;
                this.RaisePropertyChanged("SelectedColor");
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected color.
        /// </summary>
        public int SelectedColorIndex
        {
            get
            {
                return this.selectedColorIndex;
            }

            set
            {
                // AddColor does not update this value, but the move and remove commands read it as
                // the position of the current step.
                this.selectedColorIndex = value;
                this.RaisePropertyChanged("SelectedColorIndex");
            }
        }

        /// <summary>
        /// The sync outputs.
        /// </summary>
        private void SyncOutputs()
        {
            try
            {
                // Nothing is copied unless a selected local output exists to act as the source.
                // That also means SelectedDevice is not null in the filter below.
                if (this.SelectedOutput is LocalLightOutput)
                {
                    // The selected device itself is excluded, because it is the source of the
                    // values being copied.
                    foreach (Device device in this.StandbyDevices.Where(o => !o.ID.Equals(this.SelectedDevice.ID)))
                    {
                        var curOutput =
                            this.CurSettings.LastDay.LocalOutputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID));
                        // A standby device with no local entry in LastDay is skipped, not created.
                        if (curOutput != null)
                        {
                            // The enabled state goes to every other standby device, whatever its
                            // type.
                            curOutput.UpdateEnabled((this.SelectedOutput as LocalLightOutput).Enabled);

                            // DMX steps and cycle time go only to devices that are also in
                            // SelectedDevices, which share the source's type. For example, with
                            // standby [R1 (source), R2, W1] and selected [R1, R2], R2 gets all
                            // three values and W1 only the enabled state.
                            if (this.SelectedDevices.FirstOrDefault(d => d.ID.Equals(device.ID)) != null)
                            {
                                curOutput.UpdateDMX((this.SelectedOutput as LocalLightOutput).DMX);
                                curOutput.UpdateCycleTime((this.SelectedOutput as LocalLightOutput).CycleTime);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error is logged; devices already updated keep the copied values.
                ErrorLog.Instance.Log("DefaultViewModel SyncOutputs: " + ex);
            }
        }

        /// <summary>
        /// Gets the next device.
        /// </summary>
        public RelayCommand<bool> NextDevice => new RelayCommand<bool>(
            b =>
            {
                try
                {
                    // Without a current device, only the UpdateList message at the end is sent.
                    if (this.SelectedDevice != null)
                        if (this.StandbyDevices.Count > 1
                            && this.StandbyDevices.Count > this.SelectedDevices.Count)
                        {
                            // Switching between types is used when more than one standby device
                            // exists and not all of them are selected, which means another type is
                            // present.
                            int index = this.StandbyDevices.IndexOf(this.SelectedDevice);
                            // A forward scan looks for the first later device of a different type.
                            // For example, with standby [R1, R2, W1, W2] and R2 current, index 2
                            // (W1) differs, so W1 becomes current and SelectedDevices becomes [W1,
                            // W2].
                            while (index + 1 < this.StandbyDevices.Count)
                            {
                                index++;
                                if (this.StandbyDevices[index].Type != this.SelectedDevice.Type)
                                {
                                    // AutoChanging stays set while the selection is rewritten, so
                                    // a DeviceSelectionChanged raised by the grid following these
                                    // values does not rebuild it. The flag is cleared before the
                                    // color reset.
                                    this.AutoChanging = true;
                                    this.SelectedDevice = this.StandbyDevices[index];
                                    this.SelectedDevices = new ObservableCollection<Device>();
                                    // The filter reads StandbyDevices[index] lazily during
                                    // enumeration. Because index does not change inside this loop,
                                    // it always gives the new device's type.
                                    foreach (Device d in
                                        this.StandbyDevices.Where(d => d.Type == this.StandbyDevices[index].Type))
                                    {
                                        this.SelectedDevices.Add(d);
                                    }

                                    this.AutoChanging = false;
                                    if (this.SelectedOutput is LocalLightOutput)
                                    {
                                        this.SelectedColor = (this.SelectedOutput as LocalLightOutput).DMX.FirstOrDefault();
                                    }

                                    // This return leaves the whole lambda, so the UpdateList
                                    // message below is not sent on this path.
                                    return;
                                }
                            }

                            // A wrap-around scan then runs from the start up to the current
                            // position. For example, with standby [W1, R1, R2] and R2 current, the
                            // forward scan finds nothing and W1 at index 0 is picked.
                            index = 0;
                            while (index < this.StandbyDevices.IndexOf(this.SelectedDevice))
                            {
                                if (this.StandbyDevices[index].Type != this.SelectedDevice.Type)
                                {
                                    this.AutoChanging = true;
                                    this.SelectedDevice = this.StandbyDevices[index];
                                    this.SelectedDevices = new ObservableCollection<Device>();
                                    foreach (Device d in
                                        this.StandbyDevices.Where(d => d.Type == this.StandbyDevices[index].Type))
                                    {
                                        this.SelectedDevices.Add(d);
                                    }

                                    this.AutoChanging = false;
                                    if (this.SelectedOutput is LocalLightOutput)
                                    {
                                        this.SelectedColor =
                                            (this.SelectedOutput as LocalLightOutput).DMX.FirstOrDefault();
                                    }

                                    return;
                                }

                                // If every earlier device shares the current type, the command
                                // falls through without changing the selection.
                                index++;
                            }
                        }
                        else if (this.StandbyDevices.Count == 1)
                        {
                            // With a single standby device, stepping instead cycles through every
                            // DMX device of the shop, wrapping with the modulo. For example, with
                            // DMX devices [A, B, C] and C current, (2 + 1) % 3 = 0 selects A. A
                            // current device missing from that list gives IndexOf -1 and selects
                            // the first. StandbyDevices and SelectedDevices are left unchanged
                            // here.
                            this.SelectedDevice =
                                this.CurShop.DeviceCollection.Where(d => d.HasDMX).ToList()[
                                    (this.CurShop.DeviceCollection.Where(d => d.HasDMX).ToList().IndexOf(this.SelectedDevice) + 1)
                                    % this.CurShop.DeviceCollection.Where(d => d.HasDMX).ToList().Count];
                            if (this.SelectedOutput is OutputLight)
                            {
                                this.SelectedColor = (this.SelectedOutput as OutputLight).DMX.FirstOrDefault();
                            }
                        }
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Log("OutputSetupViewModel NextDevice: " + ex);
                }

                // Asks other listeners to refresh their device list. It is reached only when no
                // earlier return ran.
                Messenger.Default.Send(new GenericMessage<Messages>(Messages.UpdateList));
            });

        /// <summary>
        /// Gets the previous device.
        /// </summary>
        public RelayCommand<bool> PrevDevice => new RelayCommand<bool>(
            b =>
            {
                try
                {
                    if (this.SelectedDevice != null)
                        if (this.StandbyDevices.Count > 1
                            && this.StandbyDevices.Count > this.SelectedDevices.Count)
                        {
                            // Mirrors NextDevice: a backward scan runs first, then a wrap-around
                            // scan from the end down to the current position.
                            int index = this.StandbyDevices.IndexOf(this.SelectedDevice);
                            // For example, with standby [W1, R1, R2] and R2 current, index 1 (R1,
                            // same type) is passed and index 0 (W1) is picked, along with every
                            // standby device of W1's type.
                            while (index > 0)
                            {
                                index--;
                                if (this.StandbyDevices[index].Type != this.SelectedDevice.Type)
                                {
                                    // As in NextDevice, AutoChanging shields the rebuilt selection
                                    // from DeviceSelectionChanged.
                                    this.AutoChanging = true;
                                    this.SelectedDevice = this.StandbyDevices[index];
                                    this.SelectedDevices = new ObservableCollection<Device>();
                                    foreach (Device d in
                                        this.StandbyDevices.Where(d => d.Type == this.StandbyDevices[index].Type))
                                    {
                                        this.SelectedDevices.Add(d);
                                    }

                                    this.AutoChanging = false;
                                    if (this.SelectedOutput is OutputLight)
                                    {
                                        this.SelectedColor = (this.SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                    }

                                    return;
                                }
                            }

                            // The scan starts one past the last index because the loop decrements
                            // before reading. For example, with standby [R1, W1, R2] and R1
                            // current, the backward scan cannot run, so this one reads index 2
                            // (R2, same type) and then index 1 (W1), and picks W1.
                            index = this.StandbyDevices.Count;
                            while (index > this.StandbyDevices.IndexOf(this.SelectedDevice))
                            {
                                index--;
                                if (this.StandbyDevices[index].Type != this.SelectedDevice.Type)
                                {
                                    this.AutoChanging = true;
                                    this.SelectedDevice = this.StandbyDevices[index];
                                    this.SelectedDevices = new ObservableCollection<Device>();
                                    foreach (Device d in
                                        this.StandbyDevices.Where(d => d.Type == this.StandbyDevices[index].Type))
                                    {
                                        this.SelectedDevices.Add(d);
                                    }

                                    this.AutoChanging = false;
                                    if (this.SelectedOutput is OutputLight)
                                    {
                                        this.SelectedColor = (this.SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                    }

                                    return;
                                }
                            }
                        }
                        else if (this.StandbyDevices.Count == 1)
                        {
                                // With a single standby device, stepping goes back through the
                                // shop's DMX devices. The first device wraps to the last: with [A,
                                // B, C], A moves to C and B moves to A.
                                if(this.CurShop.DeviceCollection.Where(d => d.HasDMX).ToList().IndexOf(this.SelectedDevice) == 0)
                                {
                                    this.SelectedDevice = this.CurShop.DeviceCollection.Where(d => d.HasDMX).ToList().Last();
                                }
                                else
                                {
                                    this.SelectedDevice = this.CurShop.DeviceCollection.Where(d => d.HasDMX).ToList()[this.CurShop.DeviceCollection.Where(d => d.HasDMX).ToList().IndexOf(this.SelectedDevice) - 1];
                                }

                                if (this.SelectedOutput is OutputLight)
                                {
                                    this.SelectedColor = (this.SelectedOutput as OutputLight).DMX.FirstOrDefault();
                                }
                        }
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Log("OutputSetupViewModel PrevDevice: " + ex);
                }
            });

        /// <summary>
        /// Gets the add color.
        /// </summary>
        public RelayCommand<object> AddColor => new RelayCommand<object>(
            obj =>
            {
                try
                {
                    // The parameter is expected to be the output the view edits; any other object
                    // is ignored.
                    if (obj is LocalLightOutput)
                    {
                        // The owning device supplies the channel count for the new step. An output
                        // whose DeviceRef matches no shop device gets nothing.
                        var device = this.CurShop.DeviceCollection.FirstOrDefault(d => d.ID.Equals((obj as LocalLightOutput).DeviceRef));

                        if (device != null)
                        {
                            // With several outputs selected, each of them gets its own new step
                            // built with this device's channel count. Otherwise only the passed
                            // output gets one.
                            if (this.SelectedOutputs.Count > 1)
                            {
                                foreach (LocalLightOutput o in this.SelectedOutputs)
                                {
                                    o.DMX.Add(new DMXOutput(device.Channels, true));
                                }
                            }
                            else
                            {
                                (obj as LocalLightOutput).DMX.Add(new DMXOutput(device.Channels, true));
                            }

                            // The editor then shows the last step of SelectedOutput, which is the
                            // step just added when the passed output is the selected one.
                            this.SelectedColor =
                                (this.SelectedOutput as LocalLightOutput).DMX.LastOrDefault();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Log("RemoveDeviceFromSensor AddColor: " + ex);
                }
            });

        /// <summary>
        /// Gets or sets a value indicating whether set output popup.
        /// </summary>
        public bool SetOutputPopup
        {
            get
            {
                return this.setOutputPopup;
            }

            set
            {
                this.setOutputPopup = value;
                this.RaisePropertyChanged("SetOutputPopup");
            }
        }

        /// <summary>
        /// Gets the refresh output preview.
        /// </summary>
        public RelayCommand RefreshOutputPreview => new RelayCommand(() => { this.RaisePropertyChanged("SelectedColor"); });

        /// <summary>
        /// Gets the move color up.
        /// </summary>
        public RelayCommand MoveColorUp => new RelayCommand(() =>
                                                                {
                                                                    // Index 0 cannot move up. For example, steps [a, b,
                                                                    // c] at index 2 become [a, c, b] after Move(2, 1).
                                                                    // Only the selected output is moved.
                                                                    if (this.SelectedColorIndex > 0 && this.SelectedOutput != null && this.SelectedOutput is LocalLightOutput)
                                                                    {
                                                                        (this.SelectedOutput as LocalLightOutput).DMX.Move(this.SelectedColorIndex, this.SelectedColorIndex - 1);
                                                                        // With several outputs selected, SyncOutputs then
                                                                        // copies the new order to the other selected standby
                                                                        // devices.
                                                                        if (this.SelectedOutputs.Count > 1)
                                                                        {
                                                                            this.SyncOutputs();
                                                                        }
                                                                    }
                                                                });

        /// <summary>
        /// Gets the move color down.
        /// </summary>
        public RelayCommand MoveColorDown => new RelayCommand(() =>
                                                                  {
                                                                      // The last step cannot move down: with three steps,
                                                                      // index 1 moves to 2, but index 2 fails the check 2
                                                                      // + 1 < 3. A negative index is rejected too.
                                                                      if (this.SelectedColorIndex > -1 && this.SelectedOutput != null && this.SelectedOutput is LocalLightOutput && this.SelectedColorIndex + 1 < (this.SelectedOutput as LocalLightOutput).DMX.Count)
                                                                      {
                                                                          (this.SelectedOutput as LocalLightOutput).DMX.Move(this.SelectedColorIndex, this.SelectedColorIndex + 1);
                                                                          // The reordered list is copied to the other selected
                                                                          // standby devices in the same way as after a move
                                                                          // up.
                                                                          if (this.SelectedOutputs.Count > 1)
                                                                          {
                                                                              this.SyncOutputs();
                                                                          }
                                                                      }
                                                                  });

        /// <summary>
        /// Gets the remove color.
        /// </summary>
        public RelayCommand<object> RemoveColor => new RelayCommand<object>(
            o =>
            {
                try
                {
                    // o is the step to delete. Without a selected local output, nothing is
                    // removed.
                    if (o is DMXOutput && this.SelectedOutput != null && this.SelectedOutput is LocalLightOutput)
                    {
                        // With several outputs selected, the step at SelectedColorIndex is removed
                        // from every selected output. The position, not the passed object, decides
                        // which step goes.
                        if (this.SelectedOutputs.Count > 1)
                        {
                            int index = this.SelectedColorIndex;
                            if (index > -1)
                            {
                                foreach (var output in this.SelectedOutputs)
                                {
                                    (output as LocalLightOutput).DMX.RemoveAt(index);
                                }
                            }
                        }
                        else
                        {
                            // A single output keeps at least one step, because removal is refused
                            // when only one is left. After a removal, the editor jumps back to the
                            // first step.
                            if ((this.SelectedOutput as LocalLightOutput).DMX.Count > 1)
                            {
                                (this.SelectedOutput as LocalLightOutput).DMX.Remove(o as DMXOutput);

                                this.SelectedColor =
                                    (this.SelectedOutput as LocalLightOutput).DMX.FirstOrDefault();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any error is logged; outputs handled before it keep their removals.
                    ErrorLog.Instance.Log("RemoveDeviceFromSensor RemoveColor: " + ex);
                }
            });

        /// <summary>
        /// Gets the current day.
        /// </summary>
        /// <returns>
        /// The <see cref="iDay"/>.
        /// </returns>
        private iDay GetCurDay()
        {
            try
            {
                // Splits are sorted by StartDate; the active one is the last split whose start is
                // not after today.
                List<TimeSplit> times = this.CurShop.TimeCollection.OrderBy(t => t.StartDate).ToList();
                foreach (TimeSplit ts in times)
                {
                    // StartDate is compared with a date that keeps today's month and day but uses
                    // the year written here.
                    if (ts.StartDate > new DateTime(2016, DateTime.Now.Month, DateTime.Now.Day))
                    {
                        // The first split that starts after today ends the search, and the one
                        // before it is used. If even the first split starts later, the last split
                        // is used. For example, with splits starting Mar 1 and Sep 1, May 10 picks
                        // Mar 1 and Jan 20 picks Sep 1.
                        return times.IndexOf(ts) - 1 < 0
                                   ? this.GetDaySplit(times.Last().WeekCollection)
                                   : this.GetDaySplit(times[times.IndexOf(ts) - 1].WeekCollection);
                    }

                    // When no split starts after today, this check on the final element returns
                    // the last split.
                    if (times.IndexOf(ts) == times.Count - 1)
                    {
                        return this.GetDaySplit(times.Last().WeekCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("DefaultViewModel GetCurDay: " + ex);
            }

            // With no splits, or after an error, a new DaySplit is returned instead of null.
            return new DaySplit();
        }

        /// <summary>
        /// Gets the day split.
        /// </summary>
        /// <param name="weeks">
        /// The weeks.
        /// </param>
        /// <returns>
        /// The <see cref="iDay"/>.
        /// </returns>
        private iDay GetDaySplit(ObservableCollection<WeekSplit> weeks)
        {
            try
            {
                // Week splits are checked in stored order, and the first one whose WeekDays flag
                // for today is set decides. The cast of DayOfWeek indexes Sunday as 0 through
                // Saturday as 6.
                foreach (WeekSplit ws in weeks)
                {
                    if (ws.WeekDays[(int)DateTime.Now.DayOfWeek])
                    {
                        // Uses the same search as GetCurDay, but by time of day. A matching week
                        // with no day splits lets the scan go on to the next week.
                        List<DaySplit> days = ws.DayCollection.OrderBy(d => d.StartTime).ToList();
                        foreach (DaySplit day in days)
                        {
                            // The slot before the first one starting later than now is active; if
                            // the first slot already starts later, the last slot is used. For
                            // example, with slots at 06:00, 12:00 and 18:00, 13:30 picks 12:00 and
                            // 03:00 picks 18:00. A slot starting at the current second counts as
                            // started.
                            if (day.StartTime > new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second))
                            {
                                return days.IndexOf(day) - 1 < 0
                                           ? this.CheckIfGrouped(days.Last())
                                           : this.CheckIfGrouped(days[days.IndexOf(day) - 1]);
                            }

                            // When no slot starts later than now, the last slot is used.
                            if (days.IndexOf(day) == days.Count - 1)
                            {
                                return this.CheckIfGrouped(days.Last());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("OutputController GetDaySplit: " + ex);
            }

            // With no matching week, or after an error, a new DaySplit is returned.
            return new DaySplit();
        }

        /// <summary>
        /// The check if grouped.
        /// </summary>
        /// <param name="day">
        /// The day.
        /// </param>
        /// <returns>
        /// The <see cref="iDay"/>.
        /// </returns>
        private iDay CheckIfGrouped(DaySplit day)
        {
            try
            {
                // A day with a GroupID is replaced by its DayGroup when that group exists in the
                // shop. Otherwise the day itself is returned.
                if (day.GroupID != null)
                {
                    DayGroup dGroup = this.CurShop.GroupCollection.FirstOrDefault(g => g.ID.Equals(day.GroupID));
                    // The cast gives both branches of the conditional the common iDay type.
                    return dGroup != null ? dGroup : (iDay)day;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("OutputController CheckIfGrouped: " + ex);
            }

            return day;
        }

    }
}
