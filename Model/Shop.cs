/*
 * Keeps one shop's whole configuration: a schedule tree of time, week and day splits, day groups,
 * areas with a background image, devices and device groups, the sending address and kiosk window
 * settings. Serialization is custom: collections are stored by name, and the image is stored as
 * PNG bytes. SenderIP is restored through its setter, so ACN.Instance.Init runs on load when the
 * address is local. InitData reconciles day splits and day groups with DeviceCollection by
 * dropping outputs whose device is gone and adding one for each device that lacks one.
 */
using ACNHandler;
using GalaSoft.MvvmLight;
using LogHandler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Model
{
    [Serializable()]
    public class Shop : ObservableObject, ISerializable
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetDllDirectory(string lpPathName);
        /// <summary>
        /// Win32 calls used by KioskMode to find the taskbar window by its class name and hide or
        /// show it.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int FindWindow(string className, string windowText);
        [DllImport("user32.dll")]
        static extern int ShowWindow(int hwnd, int command);
        /// <summary>
        /// ShowWindow command values for hiding and showing a window.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 1;
        /// <summary>
        /// A fresh value for each new shop; the deserialising constructor overwrites it with the
        /// saved ID.
        /// </summary>
        private Guid id = Guid.NewGuid();
        public Guid ID
        {
            get { return id; }
        }        
        /// <summary>
        /// A new shop starts with one TimeSplit, which starts with one WeekSplit holding one
        /// DaySplit, so InitData has at least one day to fill.
        /// </summary>
        private ObservableCollection<TimeSplit> timeCollection = new ObservableCollection<TimeSplit>() { new TimeSplit() };
        public ObservableCollection<TimeSplit> TimeCollection
        {
            get { return timeCollection; }
            set { timeCollection = value; RaisePropertyChanged("TimeCollection"); }
        }

        private ObservableCollection<DayGroup> groupCollection = new ObservableCollection<DayGroup>();
        public ObservableCollection<DayGroup> GroupCollection
        {
            get { return groupCollection; }
            set { groupCollection = value; RaisePropertyChanged("GroupCollection"); }
        }

        private ObservableCollection<Area> areaCollection = new ObservableCollection<Area>();
        public ObservableCollection<Area> AreaCollection
        {
            get { return areaCollection; }
            set
            {
                areaCollection = value;
                RaisePropertyChanged("AreaCollection");
            }
        }

        private BitmapImage areaImage;
        public BitmapImage AreaImage
        {
            get { return areaImage; }
            set
            {
                areaImage = value;
                RaisePropertyChanged(nameof(AreaImage));
            }
        }

        private ObservableCollection<DeviceGroup> deviceGroups = new ObservableCollection<DeviceGroup>();
        public ObservableCollection<DeviceGroup> DeviceGroups
        {
            get { return deviceGroups; }
            set
            {
                deviceGroups = value;
                RaisePropertyChanged("DeviceGroups");
            }
        }

        private ObservableCollection<Device> deviceCollection = new ObservableCollection<Device>();
        public ObservableCollection<Device> DeviceCollection
        {
            get { return deviceCollection; }
            set
            {
                deviceCollection = value;
                RaisePropertyChanged("DeviceCollection");
            }
        }

        /// <summary>
        /// Recomputed from the network adapters on every read, so each SenderIP set queries the
        /// interfaces again. Loopback and IPv6 addresses are skipped.
        /// </summary>
        public List<IPAddress> Addresses
        {
            get
            {
                List<IPAddress> adresses = new List<IPAddress>();
                NetworkInterface[] nInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface netInterface in nInterfaces)
                {
                    IPInterfaceProperties ipProps = netInterface.GetIPProperties();
                    foreach (UnicastIPAddressInformation addr in ipProps.UnicastAddresses)
                    {
                        if (!IPAddress.IsLoopback(addr.Address))
                        {
                            if (addr.Address.AddressFamily != AddressFamily.InterNetworkV6)
                            {
                                // only addresses with the subnet mask 255.0.0.0
                                if (addr.IPv4Mask.Address.Equals(255L))
                                {
                                    adresses.Add(addr.Address);
                                }
                            }
                        }
                    }
                }
                return adresses;
            }
        }

        private IPAddress senderIP;
        public IPAddress SenderIP
        {
            get
            {
                return senderIP;
            }
            set
            {
                // The value is stored and announced whether or not it matches an adapter; Contains
                // compares addresses by value, and a null value never matches.
                senderIP = value;
                // Only initialise the sender on a local address.
                if (Addresses.Contains(value))
                {
                    ACN.Instance.Init(value);
                }
                RaisePropertyChanged("SenderIP");
            }
        }

        private bool kioskMode = false;
        public bool KioskMode
        {
            get
            {
                return this.kioskMode;
            }
            set
            {
                // Enabling hides the taskbar, fixes the window size, maximises the window, removes
                // its border and then calls HideCharms. Disabling shows the taskbar and restores a
                // resizable, bordered normal window.
                try
                {
                    if (value)
                    {
                        int charmsHandle = FindWindow("Shell_TrayWnd", "");
                        ShowWindow(charmsHandle, SW_HIDE);
                        this.WindowStateBinding = WindowState.Normal;
                        this.ResizeModeBinding = ResizeMode.NoResize;
                        this.WindowStateBinding = WindowState.Maximized;
                        this.WindowStyleBinding = WindowStyle.None;
                        HideCharms();
                    }
                    else
                    {
                        int charmsHandle = FindWindow("Shell_TrayWnd", "");
                        ShowWindow(charmsHandle, SW_SHOW);
                        this.ResizeModeBinding = ResizeMode.CanResize;
                        this.WindowStateBinding = WindowState.Normal;
                        // Disabling restores the values the fields start with, CanResize and
                        // SingleBorderWindow.
                        this.WindowStyleBinding = WindowStyle.SingleBorderWindow;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged. The flag is still stored and announced, so
                    // KioskMode reports the requested mode even if the window calls failed.
                    ErrorLog.Instance.Log("AppSettings KioskMode: " + ex, false);
                }
                this.kioskMode = value;
                this.RaisePropertyChanged("KioskMode");
            }
        }

        private ResizeMode resizeModeBinding = ResizeMode.CanResize;
        public ResizeMode ResizeModeBinding
        {
            get
            {
                return resizeModeBinding;
            }
            set
            {
                this.resizeModeBinding = value;
                this.RaisePropertyChanged("ResizeModeBinding");
            }
        }

        private WindowState windowStateBinding;
        public WindowState WindowStateBinding
        {
            get
            {
                return windowStateBinding;
            }
            set
            {
                this.windowStateBinding = value;
                this.RaisePropertyChanged("WindowStateBinding");
            }
        }

        private WindowStyle windowStyleBinding = WindowStyle.SingleBorderWindow;
        public WindowStyle WindowStyleBinding
        {
            get
            {
                return this.windowStyleBinding;
            }
            set
            {
                this.windowStyleBinding = value;
                this.RaisePropertyChanged("WindowStyleBinding");
            }
        }

        public void HideCharms()
        {
            // The path resolves against the current working directory; if the executable is
            // absent, nothing happens.
            if (File.Exists(Path.GetFullPath("CharmsExecuteable/CharmsHider.exe")))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.FileName = Path.GetFullPath("CharmsExecuteable/CharmsHider.exe");
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                try
                {
                    using (Process proc = Process.Start(startInfo))
                    {
                        // Blocks the caller until the hider exits, so the KioskMode setter does
                        // not return before it finishes.
                        proc.WaitForExit();
                    }
                }
                catch (Exception exc)
                {
                    ErrorLog.Instance.Log("AppSettings HideCharms: " + exc, false);
                }
            }
        }

        public Shop()
        {

        }

        /// <summary>
        /// Restores fields by entry name and ignores unknown names; entries absent from the data
        /// leave the initialiser defaults, such as the single default TimeSplit.
        /// </summary>
        public Shop(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                switch (entry.Name)
                {
                    case "ID":
                        this.id = (Guid)entry.Value;
                        break;
                    case "KioskMode":
                        // Written to the field directly, so loading does not touch the taskbar or
                        // the window bindings; only a later KioskMode set applies them.
                        this.kioskMode = (Boolean)entry.Value;
                        break;
                    case "TimeCollection":
                        this.timeCollection = (ObservableCollection<TimeSplit>)entry.Value;
                        break;
                    case "GroupCollection":
                        this.groupCollection = (ObservableCollection<DayGroup>)entry.Value;
                        break;
                    case "DeviceGroups":
                        this.deviceGroups = (ObservableCollection<DeviceGroup>)entry.Value;
                        break;
                    case "AreaCollection":
                        this.areaCollection = (ObservableCollection<Area>)entry.Value;
                        break;
                    case "AreaName":
                        try
                        {
                            // The AreaName entry carries PNG bytes of the area image; an empty
                            // array, written when there was no image, creates no BitmapImage.
                            if (((byte[])entry.Value).Length > 0)
                            {
                                using (MemoryStream ms = new MemoryStream((byte[])entry.Value))
                                {
                                    this.areaImage = new BitmapImage();
                                    this.areaImage.BeginInit();
                                    // OnLoad decodes the whole image during EndInit, so the
                                    // MemoryStream can be disposed when the using block ends.
                                    this.areaImage.CacheOption = BitmapCacheOption.OnLoad;
                                    this.areaImage.StreamSource = ms;
                                    this.areaImage.EndInit();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A decoding failure is logged, and the loop continues with the
                            // remaining entries.
                            ErrorLog.Instance.Log("Shop Load" + ex, false);
                        }
                        break;
                    case "DeviceCollection":
                        this.deviceCollection = (ObservableCollection<Device>)entry.Value;
                        break;
                    case "SenderIP":
                        // Goes through the setter, so ACN.Instance.Init runs during loading when
                        // the saved address belongs to a local adapter.
                        this.SenderIP = (IPAddress)entry.Value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the names the deserialising constructor reads; KioskMode is saved, but only its
        /// flag is restored.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ID", this.ID);
            info.AddValue("KioskMode", this.KioskMode);
            info.AddValue("DeviceGroups", this.DeviceGroups);
            info.AddValue("TimeCollection", this.TimeCollection);
            info.AddValue("GroupCollection", this.GroupCollection);
            info.AddValue("AreaCollection", this.AreaCollection);
            info.AddValue("DeviceCollection", this.DeviceCollection);
            info.AddValue("SenderIP", this.SenderIP);
            try
            {
                // An empty array means there is no image; the reader checks for zero length.
                byte[] bytes = new byte[0];
                if (this.AreaImage != null)
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(this.AreaImage));
                    using (MemoryStream ms = new MemoryStream())
                    {
                        encoder.Save(ms);
                        bytes = ms.ToArray();
                    }
                }
                // Inside the try, so if encoding throws, AreaName is left out and a later load has
                // no area image.
                info.AddValue("AreaName", bytes);
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Log("GetObjectData" + ex, false);
            }
        }

        /// <summary>
        /// Walks every day split of every week of every time split. For each day it first drops
        /// outputs of removed devices and clears a group link that matches no group, then adds a
        /// missing output for each device. The group pass runs inside the device loop, so it
        /// repeats for each day and each device. When DeviceCollection is empty, groups are neither
        /// pruned nor filled, and with no day splits the group pass never runs.
        /// </summary>
        public void InitData()
        {
            foreach (TimeSplit timesplit in this.TimeCollection)
            {
                foreach (WeekSplit weeksplit in timesplit.WeekCollection)
                {
                    foreach (DaySplit daysplit in weeksplit.DayCollection)
                    {
                        OutputsToKeep(daysplit);
                        CheckIfGroupExists(daysplit);
                        foreach (Device device in this.DeviceCollection)
                        {
                            OutputsToCreate(daysplit, device);

                            foreach (DayGroup group in this.GroupCollection)
                            {
                                GroupOutputsToKeep(group);
                                GroupsToCreate(group, device);
                            }
                        }
                    }
                }
            }
        }

        private void CheckIfGroupExists(DaySplit day)
        {
            // Counts the groups whose ID equals the day's GroupID; zero matches means no such
            // group exists, so the link is cleared.
            if ((from g in this.GroupCollection where g.ID.Equals(day.GroupID) select g).Count() == 0)
                day.GroupID = null;
        }

        private void OutputsToKeep(DaySplit day)
        {
            // Builds a new collection instead of removing from day.Outputs, which the foreach is
            // enumerating; kept outputs stay in their order.
            var Outputs = new ObservableCollection<Output>();

            foreach (Output output in day.Outputs)
            {
                // Keeps an output only if some device has the ID it refers to.
                if (this.DeviceCollection.FirstOrDefault(d => d.ID.Equals(output.DeviceRef)) != null)
                    Outputs.Add(output);
            }
            day.Outputs = Outputs;
        }

        private void OutputsToCreate(DaySplit daysplit, Device device)
        {
            // Only a device with no output in this day gets one, so running InitData twice adds
            // nothing new, and an existing output is left as it is.
            if (daysplit.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID)) == null)
            {
                switch (device.Type)
                {
                    case DeviceType.RGB:
                    case DeviceType.White:
                        // RGB and White devices both get a light output built from the device ID
                        // and its Channels; a type value not listed here adds nothing.
                        daysplit.Outputs.Add(new OutputLight(device.ID, device.Channels));
                        break;
                    case DeviceType.QRSensor:
                        daysplit.Outputs.Add(new OutputQRSensor(device.ID));
                        break;
                    case DeviceType.ProxSensor:
                        daysplit.Outputs.Add(new OutputProximitySensor(device.ID));
                        break;
                }
            }
        }

        private void GroupOutputsToKeep(DayGroup group)
        {
            // The same pruning as OutputsToKeep, applied to a day group's outputs.
            var Outputs = new ObservableCollection<Output>();

            foreach (Output output in group.Outputs)
            {
                if (this.DeviceCollection.FirstOrDefault(d => d.ID.Equals(output.DeviceRef)) != null)
                    Outputs.Add(output);
            }
            group.Outputs = Outputs;
        }

        private void GroupsToCreate(DayGroup group, Device device)
        {
            // Mirrors OutputsToCreate for a day group, giving one output per device ID.
            if (group.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID)) == null)
            {
                switch (device.Type)
                {
                    case DeviceType.RGB:
                    case DeviceType.White:
                        group.Outputs.Add(new OutputLight(device.ID, device.Channels));
                        break;
                    case DeviceType.QRSensor:
                        group.Outputs.Add(new OutputQRSensor(device.ID));
                        break;
                    case DeviceType.ProxSensor:
                        group.Outputs.Add(new OutputProximitySensor(device.ID));
                        break;
                }
            }
        }
    }
}
