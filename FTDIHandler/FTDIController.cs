/*
 * Finds supported FTDI USB serial adapters and keeps one FTDIOutputter open for each one attached.
 * The singleton's private constructor starts a background thread that calls GetFTDIS about every
 * three seconds. GetFTDIS asks the driver for the device count. It either passes the driver's node
 * array to CreateDevicelist or, when no device is found, closes and drops all outputters.
 * CreateDevicelist keeps nodes whose description and type match the Description strings of the
 * enums at the end of the file. It then opens outputters for serials not seen before and closes
 * those whose serial is gone, with ftdiNodeList carrying the previous result from one poll to the
 * next.
 */
using FTD2XX_NET;
using GalaSoft.MvvmLight;
using LogHandler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FTDIHandler {
    internal class DMXDefinitions {
        public static int HANDLE_READY = 0;
    }
    /// <summary>
    /// Defaults give 250000 baud, eight data bits, two stop bits and no parity; BaudBreakRate is
    /// the slower rate FTDIOutputter switches to while it writes its break byte.
    /// </summary>
    public class FTDISettings {
        public FTDISettings() {
            Databits = 8;
            BaudRate = 250000;
            BaudBreakRate = 51000;
            Stopbits = 2;
            Parity = 0;
            FlowControl = 0;
            Latency = 1;
            Purge = 1;
            RTS = false;
            DTR = false;
            Timeout = 30;
        }
        public byte Databits { get; set; }
        public uint BaudBreakRate { get; set; }
        public uint BaudRate { get; set; }
        public byte Stopbits { get; set; }
        public byte Parity { get; set; }
        public UInt16 FlowControl { get; set; }
        public byte Latency { get; set; }
        public byte Purge { get; set; }
        public bool RTS { get; set; }
        public bool DTR { get; set; }
        public uint Timeout { get; set; }
    }
    public sealed class FTDIController : ObservableObject {
        static volatile FTDIController instance = null;
        static object lockInstance = new object();
        /// <summary>
        /// Double-checked locking: the volatile field and the second null test inside the lock mean
        /// that threads racing on first access still build only one controller.
        /// </summary>
        public static FTDIController Instance {
            get {
                if (instance == null) {
                    lock (lockInstance) {
                        if (instance == null) {
                            instance = new FTDIController();
                        }
                    }
                }
                return instance;
            }
        }
        FTDISettings settings = new FTDISettings();
        FTD2XX_NET.FTDI ftdi = new FTD2XX_NET.FTDI();
        List<FTDI.FT_DEVICE_INFO_NODE> ftdiNodeList = new List<FTDI.FT_DEVICE_INFO_NODE>();
        public List<Outputter.FTDIOutputter> FTDIOutputters { get { return ftdiOutputters; } }
        List<Outputter.FTDIOutputter> ftdiOutputters = new List<Outputter.FTDIOutputter>();

        private FTDIController() {
            new Thread(() => {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            while(true) {
                GetFTDIS();
                // The stopwatch is restarted only after this wait, so the three seconds include
                // the poll itself: a poll taking 1 s is followed by about 2 s of 200 ms sleeps.
                while(sw.Elapsed.TotalSeconds < 3)
                    Thread.Sleep(200);
                sw.Restart();
            }
        }) { IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start();
       } 
        public void GetFTDIS() {
            uint NumberOfDevices = 0;
            FTDI.FT_STATUS ftdiStatus = FTDI.FT_STATUS.FT_OK;
            ftdiStatus = ftdi.GetNumberOfDevices(ref NumberOfDevices);
            FTDI.FT_DEVICE_INFO_NODE[] DeviceInfoList = new FTDI.FT_DEVICE_INFO_NODE[NumberOfDevices];
            // The lock guards only the try statement, so the outputter list is not changed while
            // another caller holding the same lock reads it.
            lock (ftdiOutputters)
            try {
                // A failed count, or a count of zero, takes the else branch, which closes and
                // forgets every device.
                if (ftdiStatus == FTDI.FT_STATUS.FT_OK && NumberOfDevices > 0) {
                    ftdiStatus = ftdi.GetDeviceList(DeviceInfoList);
                    if (ftdiStatus == FTDI.FT_STATUS.FT_OK) { 
                        CreateDevicelist(DeviceInfoList);
                    }
                } else {
                    ftdiNodeList.Clear();
                    FTDIOutputters.ForEach(o => o.Close());
                    FTDIOutputters.Clear();
                }
            } catch (Exception e) { ErrorLog.Instance.Log("FTDIController GetFTDIS: " + e); }
            // Raised after every poll, whether or not the device set changed.
            RaisePropertyChanged("GetSerials");
        }
        void CreateDevicelist(FTDI.FT_DEVICE_INFO_NODE[] nodeList) {
            try {
                List<FTDI.FT_DEVICE_INFO_NODE> newList = new List<FTDI.FT_DEVICE_INFO_NODE>();
                foreach (FTDI.FT_DEVICE_INFO_NODE node in nodeList) {
                    // Casting each index back to the enum works because both enums use default
                    // numbering from zero with no gaps.
                    int ftdiCount = Enum.GetValues(typeof(FTDI_DESCRIPTIONS)).Length;
                    string[] FTDI_STRINGS = new string[ftdiCount];
                    for (int i = 0; i < Enum.GetValues(typeof(FTDI_DESCRIPTIONS)).Length; i++) {
                        FTDI_STRINGS[i] = GetEnumDescription((FTDI_DESCRIPTIONS)i);
                    }
                    ftdiCount = Enum.GetValues(typeof(FTDI_TYPES)).Length;
                    string[] FTDI_TYPE_STRINGS = new string[ftdiCount];
                    for (int i = 0; i < Enum.GetValues(typeof(FTDI_TYPES)).Length; i++) {
                        FTDI_TYPE_STRINGS[i] = GetEnumDescription((FTDI_TYPES)i);
                    }
                    if (FTDI_STRINGS.Contains(node.Description.ToString()) && FTDI_TYPE_STRINGS.Contains(node.Type.ToString())) {
                        // HANDLE_READY is zero, so a node with a nonzero handle is kept only if
                        // its serial was already in the previous list; otherwise it is skipped.
                        if (node.ftHandle != (IntPtr)DMXDefinitions.HANDLE_READY) {
                            if (ftdiNodeList.FirstOrDefault(s => s.SerialNumber.Equals(node.SerialNumber)) == null) {
                                continue;
                            }
                        }
                        newList.Add(node);
                    }
                }
                foreach (FTDI.FT_DEVICE_INFO_NODE node in newList) {
                    // Serials not present in the previous poll get a new outputter, which opens
                    // and configures the device in its constructor.
                    if (!ftdiNodeList.Select(n => n.SerialNumber).Contains(node.SerialNumber)) {
                        FTDIOutputters.Add(new Outputter.FTDIOutputter(settings, node.SerialNumber));
                    }
                }
                // Serials from the previous poll that are missing now have their outputter closed
                // and removed from the list.
                foreach (FTDI.FT_DEVICE_INFO_NODE oldNode in ftdiNodeList) {
                    if (!newList.Select(n => n.SerialNumber).Contains(oldNode.SerialNumber)) {
                        Outputter.FTDIOutputter unplugged = FTDIOutputters.FirstOrDefault(f => f.Serial.Equals(oldNode.SerialNumber));
                        if (unplugged != null) unplugged.Close();
                        FTDIOutputters.Remove(unplugged);
                    }
                }
                ftdiNodeList = newList;
            } catch (Exception e) { ErrorLog.Instance.Log("FTDIController CreateDevicelist: " + e); }
        }
        /// <summary>
        /// Returns the Description attribute text, for example "FT232R USB UART" for
        /// FTDI_DESCRIPTIONS.USB_UART, and falls back to the member name if there is no attribute
        /// or reflection throws.
        /// </summary>
        private string GetEnumDescription(Enum value) {
            try {
                Type type = value.GetType();
                System.Reflection.FieldInfo fi = type.GetField(value.ToString());

                System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

                if (attributes != null && attributes.Length > 0)
                    return attributes[0].Description;
            } catch (Exception e) { ErrorLog.Instance.Log("FTDIController GetEnumDescription: " + e); }
            return value.ToString();
        }
    }
    public enum FTDI_DESCRIPTIONS
    {
        [System.ComponentModel.Description("FT232R USB UART")]
        USB_UART,
        [System.ComponentModel.Description("TTL232R-3V3")]
        TTL232R_3V3
    }
    public enum FTDI_TYPES
    {
        [System.ComponentModel.Description("FT_DEVICE_232R")]
        FT_DEVICE_232R
    }
}
