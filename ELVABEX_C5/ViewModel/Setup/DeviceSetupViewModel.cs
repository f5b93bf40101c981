/*
 * Backs a setup screen that adds, names, groups and DMX-addresses the devices of the shop held in
 * Settings. Bound properties hold the current choices (type, name, device, universe, address), and
 * commands change CurShop.DeviceCollection or DeviceGroups, calling CurShop.InitData after a
 * device is added or removed. SuggestName and SuggestAddress derive defaults from the existing
 * collection. Changing SelectedType re-runs the name suggestion, and changing SelectedUniverse
 * re-runs the address suggestion for SelectedDevice. SetDMX assigns an address and sends it
 * through the ACN handler, and IsBroadcasting stays raised until EndBroadcast sends the stop
 * message. Most commands log their exceptions instead of letting them escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LogHandler;
using Model;
using ProximityHandler;

namespace SelneTra.ViewModel.Setup
{
    public class DeviceSetupViewModel : ViewModelBase
    {
        private DeviceType selectedType;
        private Device selectedDevice;
        private bool isBroadcasting;
        private bool showAdded;
        private bool showDMX;
        private bool setupDeviceCheck;
        private DeviceGroup selectedDeviceGroup;
        /// <summary>
        /// Takes a snapshot of sensor serials while holding the lock on the controller's sensor
        /// list. ToList materialises the projection inside the lock, so later changes to that list
        /// do not affect the returned values. Bindings re-read it when RefreshFTDIS raises its
        /// change.
        /// </summary>
        public IEnumerable<string> ProxSensors
        {
            get { lock (ProxController.Instance.ProxSensors) return ProxController.Instance.ProxSensors.Select(s => s.Serial).ToList(); }
        }

        /// <summary>
        /// Builds a new list on each read. Its order sets how the TypeUp and TypeDown cases in
        /// ComboCmd step through the types.
        /// </summary>
        public IEnumerable<DeviceType> DeviceEnumTypeValues
        {
            get
            {
                return new List<DeviceType>
                {
                    DeviceType.RGB,
                    DeviceType.White,
                    DeviceType.ProxSensor,
                    DeviceType.QRSensor
                };
            }
        }

        /// <summary>
        /// Starts at 1, the lowest address the SelectedDMX setter accepts.
        /// </summary>
        private int selectedDMX = 1;

        /// <summary>
        /// Starts at 1, because the SelectedUniverse setter never stores zero.
        /// </summary>
        private byte selectedUniverse = 1;
        private string selectedName = string.Empty;
        private string addedName = string.Empty;

        public DeviceSetupViewModel()
        {
            Init();
        }

        /// <summary>
        /// Chooses the first group and the first device only when nothing is selected yet, so
        /// calling it again keeps an existing choice. Either one stays null when the shop has none.
        /// </summary>
        public void Init()
        {
            if (SelectedDeviceGroup == null)
            {
                SelectedDeviceGroup = CurShop.DeviceGroups.FirstOrDefault();
            }

            if (SelectedDevice == null)
            {
                SelectedDevice = CurShop.DeviceCollection.FirstOrDefault();
            }
        }

        public int SelectedDMX
        {
            get { return selectedDMX; }
            set
            {
                // Clamps into the DMX range 1 to 512 instead of rejecting the value, so stepping
                // commands may overshoot. For example, 505 plus 10 becomes 512, and 5 minus 10
                // becomes 1.
                if (value < 1)
                {
                    value = 1;
                }
                else if (value > 512)
                {
                    value = 512;
                }
                selectedDMX = value;
                RaisePropertyChanged("SelectedDMX");
            }
        }

        public byte SelectedUniverse
        {
            get { return selectedUniverse; }
            set
            {
                // Zero is not stored, so the previous universe stays. Byte arithmetic wraps:
                // UniverseDown from 1 yields 0, and UniverseUp from 255 also yields 0. Both
                // therefore leave the universe as it was.
                if (value > 0)
                {
                    selectedUniverse = value;
                }
                else
                {
                    value = 1;
                }
                // Every assignment re-suggests an address for SelectedDevice in the new universe,
                // and that suggestion may overwrite SelectedDMX. Callers that want a specific
                // address must set SelectedDMX after setting the universe.
                SuggestAddress(SelectedDevice);
                RaisePropertyChanged("SelectedUniverse");
            }
        }

        public RelayCommand Edit
        {
            get { return new RelayCommand(() => { }); }
        }

        public RelayCommand<string> UniverseCMD
        {
            get
            {
                // Like every command property here, the getter builds a new RelayCommand on each
                // read. The parameter names the step, and any other string is ignored.
                return new RelayCommand<string>(s =>
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(s))
                        {
                            switch (s)
                            {
                                case "UniverseUp":
                                    SelectedUniverse++;
                                    break;
                                case "UniverseDown":
                                    SelectedUniverse--;
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Instance.Log("DeviceSetupViewModel ComboCmd: " + e);
                    }
                });
            }
        }

        public string SelectedName
        {
            get { return selectedName; }
            set
            {
                selectedName = value;
                RaisePropertyChanged("SelectedName");
            }
        }

        public DeviceType SelectedType
        {
            get { return selectedType; }
            set
            {
                selectedType = value;
                // Changing the type proposes a fresh default name before the change is raised.
                SuggestName();
                RaisePropertyChanged("SelectedType");
            }
        }

        public Device SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }

        public Shop CurShop
        {
            // Read through Settings on every access, so all commands act on whichever shop is
            // current at that moment.
            get { return Settings.Instance.CurrentShop; }
        }

        public bool IsBroadcasting
        {
            get { return isBroadcasting; }
            set
            {
                isBroadcasting = value;
                RaisePropertyChanged("IsBroadcasting");
            }
        }

        public RelayCommand AddDevice
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The new device takes the selected type and name. InitData runs after
                        // each change to the device collection, both here and in RemoveDevice.
                        CurShop.DeviceCollection.Add(new Device(SelectedType)
                        {
                            Name =  SelectedName
                        });
                        CurShop.InitData();
                        // AddedName is set first so it is already current when ShowAdded turns
                        // true. Toggling ShowAdded from false to true gives bindings a fresh
                        // transition to true on each add, even when the notice is already showing.
                        AddedName = SelectedName;
                        ShowAdded = false;
                        ShowAdded = true;
                        // Proposes the next free name so that repeated adds get distinct names.
                        // For example, after the first device of a type is added, the count of
                        // that type is 1, so the suggestion ends in "#2".
                        SuggestName();
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Instance.Log("DeviceSetupViewModel AddDevice: " + e);
                    }
                });
            }
        }

        public string AddedName
        {
            get { return addedName; }
            set
            {
                addedName = value;
                RaisePropertyChanged("AddedName");
            }
        }

        public bool ShowAdded
        {
            get { return showAdded; }
            set
            {
                showAdded = value;
                RaisePropertyChanged("ShowAdded");
            }
        }

        public bool ShowDMX
        {
            get { return showDMX; }
            set
            {
                showDMX = value;
                RaisePropertyChanged("ShowDMX");
            }
        }

        public RelayCommand RefreshFTDIS
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Only raises a change notice, so bindings re-read ProxSensors and get a fresh
                    // snapshot.
                    RaisePropertyChanged("ProxSensors");
                });
            }
        }

        public RelayCommand<object> RemoveDevice
        {
            get
            {
                return new RelayCommand<object>(o =>
                {
                    try
                    {
                        // Parameters that are not a Device are ignored. After removal the
                        // selection falls back to the first remaining device, or to null when none
                        // remain.
                        if (o is Device)
                        {
                            CurShop.DeviceCollection.Remove(o as Device);
                            SelectedDevice = CurShop.DeviceCollection.FirstOrDefault();
                            CurShop.InitData();
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Instance.Log("DeviceSetupViewModel RemoveDevice: " + e);
                    }
                });
            }
        }

        public RelayCommand AutoAdress
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Resetting to universe 1 also re-runs the suggestion for SelectedDevice
                    // through the setter. The search for each device therefore starts from
                    // universe 1.
                    SelectedUniverse = 1;

                    // Only devices whose address is -1 are assigned. Each result is written back
                    // before the next suggestion, so later devices see earlier ones as occupied:
                    // two 3-channel devices in an otherwise empty universe 1 get addresses 1 and
                    // 4. SuggestAddress may move SelectedUniverse, and that universe carries over
                    // to the next device. A device without DMX is not searched for and takes the
                    // current universe and address as they stand.
                    foreach (Device device in CurShop.DeviceCollection.Where(d => d.DmxAddress == -1))
                    {
                        SuggestAddress(device);
                        device.Universe = SelectedUniverse;
                        device.DmxAddress = SelectedDMX;
                    }
                });
            }
        }

        public RelayCommand<object> SetDMXWithoutBroadcast
        {
            get
            {
                return new RelayCommand<object>(o =>
                {
                    try
                    {
                        // Writes the selected universe and address onto the device without sending
                        // anything. ShowDMX toggles from false to true so bindings see a new
                        // transition each time.
                        if (o is Device)
                        {
                            (o as Device).Universe = SelectedUniverse;
                            (o as Device).DmxAddress = SelectedDMX;
                            ShowDMX = false;
                            ShowDMX = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Instance.Log("DeviceSetupViewModel SetDMXWithoutBroadcast: " + e);
                    }
                });
            }
        }

        public RelayCommand<object> SetDMX
        {
            get
            {
                return new RelayCommand<object>(o =>
                {
                    try
                    {
                        if (o is Device)
                        {
                            (o as Device).Universe = SelectedUniverse;
                            (o as Device).DmxAddress = SelectedDMX;
                            // The address is sent together with the selected universe. The cast to
                            // ushort loses nothing, because SelectedDMX is kept within 1 to 512.
                            // IsBroadcasting stays true until EndBroadcast runs.
                            ACNHandler.ACN.Instance.sendSetAddress((ushort)SelectedDMX, SelectedUniverse);
                            IsBroadcasting = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Instance.Log("DeviceSetupViewModel SetDMX: " + e);
                    }
                });
            }
        }

        public RelayCommand ToggleIdentify
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Flips the identify flag on the selected device, and does nothing when no
                    // device is selected.
                    if (SelectedDevice != null)
                    {
                        SelectedDevice.Identifying = !SelectedDevice.Identifying;
                    }
                });
            }
        }

        public RelayCommand NextDevice
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // With no selection, the first DMX-capable device is chosen.
                        if (SelectedDevice == null)
                        {
                            SelectedDevice =
                                CurShop.DeviceCollection.FirstOrDefault(
                                    d =>
                                        d.HasDMX);
                        }
                        else
                        {
                            // Steps forward through the DMX-capable devices and wraps with the
                            // modulo: with three such devices, index 2 goes to (2+1)%3 = 0. A
                            // selection that is not in that list has IndexOf -1, so it moves to
                            // index 0. With no DMX-capable devices, the modulo divides by zero and
                            // the exception is logged.
                            SelectedDevice =
                                CurShop.DeviceCollection.Where(
                                    d =>
                                        d.HasDMX).ToList()[
                                            (CurShop.DeviceCollection.Where(
                                                d =>
                                                    d.HasDMX).ToList().IndexOf(SelectedDevice) + 1)%
                                            CurShop.DeviceCollection.Where(
                                                d =>
                                                    d.HasDMX).ToList().Count];
                        }

                        // Only the address is loaded from the device; the selected universe is
                        // kept. A device without a positive address gets a suggested one instead.
                        // A null selection at this point throws, and the exception is logged.
                        if (SelectedDevice.DmxAddress > 0)
                        {
                            SelectedDMX = SelectedDevice.DmxAddress;
                        }
                        else
                        {
                            SuggestAddress(SelectedDevice);
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Instance.Log("DeviceSetupViewModel NextDevice: " + e);
                    }
                });
            }
        }

        public RelayCommand PrevDevice
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        if (SelectedDevice == null)
                        {
                            SelectedDevice =
                                CurShop.DeviceCollection.FirstOrDefault(
                                    d =>
                                        d.HasDMX);
                        }
                        else if (
                            CurShop.DeviceCollection.Where(
                                d =>
                                    d.HasDMX).ToList().IndexOf(SelectedDevice) <=
                            0)
                        {
                            // Index 0, or -1 for a selection outside the DMX list, wraps to the
                            // last DMX-capable device. Last throws when there is no such device,
                            // and that exception is logged.
                            SelectedDevice = CurShop.DeviceCollection.Last(d => d.HasDMX);
                        }
                        else
                        {
                            // Otherwise steps to the previous entry in the DMX-capable list, so
                            // index 2 goes to 1.
                            SelectedDevice =
                                CurShop.DeviceCollection.Where(
                                    d =>
                                        d.HasDMX).ToList()[
                                            CurShop.DeviceCollection.Where(
                                                d =>
                                                    d.HasDMX).ToList().IndexOf(
                                                        SelectedDevice) - 1];
                        }
                        // As in NextDevice, only the address is taken from the device, or a
                        // suggested one is used when the device has none.
                        if (SelectedDevice.DmxAddress > 0)
                        {
                            SelectedDMX = SelectedDevice.DmxAddress;
                        }
                        else
                        {
                            SuggestAddress(SelectedDevice);
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Instance.Log("DeviceSetupViewModel PrevDevice: " + e);
                    }
                });
            }
        }

        public bool SetupDeviceCheck
        {
            get { return setupDeviceCheck; }
            set
            {
                setupDeviceCheck = value;
                RaisePropertyChanged("SetupDeviceCheck");
            }
        }

        public RelayCommand<string> SuggestDMX
        {
            get
            {
                return new RelayCommand<string>(s =>
                {
                    try
                    {
                        // The "Suggest" parameter forces a new suggestion for the selected device.
                        // Any other parameter loads the device's stored universe and address when
                        // it has one.
                        if (s == "Suggest")
                        {
                            SuggestAddress(SelectedDevice);
                        }
                        else
                        {
                            if (SelectedDevice.DmxAddress > 0)
                            {
                                // The universe is set before the address because the universe
                                // setter re-runs SuggestAddress, which would otherwise replace the
                                // stored address loaded on the next line.
                                SelectedUniverse = SelectedDevice.Universe;
                                SelectedDMX = SelectedDevice.DmxAddress;
                            }
                            else
                            {
                                SuggestAddress(SelectedDevice);
                            }
                            // Set on every call that is not "Suggest", whether the address was
                            // loaded or suggested. With a null SelectedDevice the check above
                            // throws first, so the flag stays unchanged and the exception is
                            // logged.
                            SetupDeviceCheck = true;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Instance.Log("DeviceSetupViewModel SuggestDMX: " + e);
                    }
                });
            }
        }

        public RelayCommand EndBroadcast
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The stop message goes to the universe selected now. It reaches the universe
                    // that SetDMX used only if SelectedUniverse has not changed in between.
                    ACNHandler.ACN.Instance.sendStopAddressSetting(SelectedUniverse);
                    IsBroadcasting = false;
                });
            }
        }

        public RelayCommand SuggestDevice
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SuggestName();
                });
            }
        }

        public RelayCommand<string> ComboCmd
        {
            get
            {
                return new RelayCommand<string>(s =>
                {
                    try
                    {
                        switch (s)
                        {
                            // Each step goes through the SelectedDMX setter, so results are
                            // clamped to 1 to 512.
                            case "DmxUp":
                                SelectedDMX++;
                                break;
                            case "DmxBigUp":
                                SelectedDMX += 10;
                                break;
                            case "DmxDown":
                                SelectedDMX--;
                                break;
                            case "DmxBigDown":
                                SelectedDMX -= 10;
                                break;
                            case "TypeUp":
                                // TypeUp moves toward the start of DeviceEnumTypeValues, and the
                                // assignment below re-runs SuggestName through the SelectedType
                                // setter.
                                var index = DeviceEnumTypeValues.ToList().IndexOf(SelectedType) - 1;
                                // At index 0 the computed index is -1, so the command returns with
                                // the type unchanged. A type outside the list gives -2 and also
                                // returns.
                                if (index < 0)
                                {
                                    return;
                                }
                                SelectedType = DeviceEnumTypeValues.ToList()[index];
                                break;
                            case "TypeDown":
                                // TypeDown moves toward the end of the list and stops at the last
                                // entry. A type outside the list has IndexOf -1, so TypeDown
                                // selects the first entry, RGB.
                                var nextIndex = DeviceEnumTypeValues.ToList().IndexOf(SelectedType) + 1;
                                if (nextIndex < DeviceEnumTypeValues.Count())
                                {
                                    SelectedType = DeviceEnumTypeValues.ToList()[nextIndex];
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Instance.Log("DeviceSetupViewModel ComboCmd: " + e);
                    }
                });
            }
        }

        public void SuggestName()
        {
            try
            {
                // Reads the DeviceAttributes attribute on the selected enum member through
                // reflection. Without that attribute, SelectedName is left as it was.
                var memInfo = SelectedType.GetType().GetMember(SelectedType.ToString());
                if (memInfo != null && memInfo.Length > 0)
                {
                    var attrs = memInfo[0].GetCustomAttributes(typeof(DeviceAttributes), false);
                    if (attrs != null && attrs.Length > 0)
                    {
                        // The first candidate numbers the name one past the count of devices of
                        // this type. With two RGB devices, it is the attribute name followed by
                        // "#3".
                        var name = ((DeviceAttributes) attrs[0]).Name + " #" +
                                   (CurShop.DeviceCollection.Count(d => d.Type.Equals(SelectedType)) + 1);
                        // string.Equals compares ordinally and case-sensitively, so a name that
                        // differs only in case does not count as taken.
                        var existing = CurShop.DeviceCollection.FirstOrDefault(d => d.Name.Equals(name));

                        if (existing != null)
                        {
                            // When the candidate is taken, the lowest number from 1 to the type
                            // count whose name is free is used. For example, with devices of this
                            // type named "#2" and "#3", "#3" is taken, then i = 1 is free, so "#1"
                            // is proposed.
                            for (var i = 1; i <= CurShop.DeviceCollection.Count(d => d.Type.Equals(SelectedType)); i++)
                            {
                                if (CurShop.DeviceCollection.FirstOrDefault(
                                    d =>
                                        d.Name.Equals(((DeviceAttributes) attrs[0]).Name + " #" + i)) == null)
                                {
                                    SelectedName = ((DeviceAttributes) attrs[0]).Name + " #" + i;
                                    return;
                                }
                            }

                            // Reached when every number from 1 to the count is taken; the
                            // count-plus-one name is then used as it stands.
                            SelectedName =
                                ((DeviceAttributes) attrs[0]).Name + " #" +
                                (CurShop.DeviceCollection.Count(d => d.Type.Equals(SelectedType)) + 1);
                        }
                        else
                        {
                            SelectedName = name;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Log("DeviceSetupViewModel SuggestName: " + e);
            }
        }

        public RelayCommand DMXSetupClose
        {
            get
            {
                return new RelayCommand(() =>
                {
                });
            }
        }

        public void SuggestAddress(Device device)
        {
            // Only DMX-capable devices get a suggestion; for any other device nothing changes. The
            // result is written to SelectedUniverse and SelectedDMX, not to the device.
            if (device != null && device.HasDMX)
            {
                int channel;

                try
                {
                    // Index 0 is left unused so that indices match DMX channels 1 to 512.
                    bool[] usedChannels = new bool[513];
                    foreach (var d in CurShop.DeviceCollection.Where(d => d.Universe == SelectedUniverse))
                    {
                        // The device itself is skipped so that its current address does not block
                        // its own re-suggestion. Devices with an address of 0 or below occupy
                        // nothing. Marking stops at channel 512 for a device whose block runs past
                        // the end.
                        if (!d.ID.Equals(device.ID) && d.DmxAddress > 0)
                        {
                            for (channel = d.DmxAddress; channel < d.DmxAddress + d.Channels && channel < usedChannels.Length; channel++)
                            {
                                usedChannels[channel] = true;
                            }
                        }
                    }

                    // Runs a first-fit search for device.Channels consecutive free channels. For
                    // example, a 3-channel device at 1 marks channels 1 to 3. A 4-channel device
                    // then skips 1 to 3 as used and picks 4, where channels 4 to 7 are free. A run
                    // that would pass 512 is cut off by the bound on j and never matches.
                    for (int address = 1; address < usedChannels.Length; address++)
                    {
                        if (!usedChannels[address])
                        {
                            for (int j = address; j < address + device.Channels && j < usedChannels.Length; j++)
                            {
                                if (usedChannels[j])
                                {
                                    break;
                                }
                                // The last channel of the run was reached without a collision, so
                                // the whole block fits.
                                if (j == address + device.Channels - 1)
                                {
                                    SelectedDMX = address;
                                    return;
                                }
                            }
                        }
                    }
                    // Next, other universes that already hold RGB, White or ProxSensor devices are
                    // tried, in collection order. The query is lazy, so it is re-evaluated by
                    // Count and again by the foreach.
                    var usedUniverses =
                        CurShop.DeviceCollection
                            .Where(
                                d =>
                                    (d.Type == DeviceType.RGB || d.Type == DeviceType.White || d.Type == DeviceType.ProxSensor) &&
                                    d.Universe != SelectedUniverse)
                            .Select(s => s.Universe).Distinct();

                    if (usedUniverses.Count() > 0)
                    {
                        foreach (byte universe in usedUniverses)
                        {
                            usedChannels = new bool[513];
                            // Occupancy here counts devices of every type in that universe, not
                            // only the three types listed above.
                            foreach (var d in CurShop.DeviceCollection.Where(d => d.Universe == universe))
                            {
                                if (!d.ID.Equals(device.ID) && d.DmxAddress > 0)
                                {
                                    for (channel = d.DmxAddress; channel < d.DmxAddress + d.Channels && channel < usedChannels.Length; channel++)
                                    {
                                        usedChannels[channel] = true;
                                    }
                                }
                            }

                            for (int address = 1; address < usedChannels.Length; address++)
                            {
                                if (!usedChannels[address])
                                {
                                    for (int j = address; j < address + device.Channels && j < usedChannels.Length; j++)
                                    {
                                        if (usedChannels[j])
                                        {
                                            break;
                                        }
                                        if (j == address + device.Channels - 1)
                                        {
                                            // The universe is set first because its setter re-runs
                                            // SuggestAddress for SelectedDevice. Assigning the
                                            // address afterwards keeps the address found here.
                                            SelectedUniverse = universe;
                                            SelectedDMX = address;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // When nothing fits anywhere, the current universe is added to the used set.
                    // The lowest universe from 1 to 254 not in that set is chosen, starting at
                    // address 1. If all of them are used, the selection is left unchanged.
                    usedUniverses = usedUniverses.Concat(new[] { SelectedUniverse }).ToList();
                    for (byte i = 1; i < 255; i++)
                    {
                        if (!usedUniverses.Contains(i))
                        {
                            SelectedUniverse = i;
                            SelectedDMX = 1;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Log("DeviceSetupViewModel SuggestAddress: " + e);
                }
            }
        }

        public DeviceGroup SelectedDeviceGroup
        {
            get { return selectedDeviceGroup; }
            set
            {
                selectedDeviceGroup = value;
                RaisePropertyChanged("SelectedDeviceGroup");
            }
        }

        public RelayCommand CreateGroup
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The new group is appended, so LastOrDefault selects it.
                    CurShop.DeviceGroups.Add(new DeviceGroup());
                    SelectedDeviceGroup = CurShop.DeviceGroups.LastOrDefault();
                });
            }
        }

        public RelayCommand DeleteGroup
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (SelectedDeviceGroup != null)
                    {
                        CurShop.DeviceGroups.Remove(SelectedDeviceGroup);
                        // After deletion, the selection falls back to the first group, or to null
                        // when none remain.
                        SelectedDeviceGroup = CurShop.DeviceGroups.FirstOrDefault();
                    }
                });
            }
        }

        public RelayCommand<IList> AddToGroup
        {
            get
            {
                return new RelayCommand<IList>(list =>
                {
                    if (list != null && SelectedDeviceGroup != null)
                    {

                        foreach (Device device in list.Cast<Device>())
                        {
                            // Groups store device IDs. FirstOrDefault on the Guid list returns
                            // Guid.Empty when no entry matches, so only IDs not already present
                            // are added, and the group never holds duplicates.
                            if (SelectedDeviceGroup.Devices.FirstOrDefault(g => g.Equals(device.ID)) == Guid.Empty)
                            {
                                SelectedDeviceGroup.Devices.Add(device.ID);
                                
                            }
                        }
                    }
                });
            }
        }

        public RelayCommand<IList> RemoveFromGroup
        {
            get
            {
                return new RelayCommand<IList>(list =>
                {
                    if (list != null && SelectedDeviceGroup != null)
                    {
                        // ToList takes a snapshot of the selection before the group is changed.
                        foreach (var o in list.Cast<Device>().ToList())
                        {
                            SelectedDeviceGroup.Devices.Remove(o.ID);
                        }
                    }
                });
            }
        }
    }
}
