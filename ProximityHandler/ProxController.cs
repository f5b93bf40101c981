/*
 * A lazily created singleton scans the FTDI driver on a background thread and keeps one
 * ProxOutputter per matching attached device, keyed by serial number. GetFTDIS reads the device
 * count and device list, then CreateDevicelist compares that list with the previous scan's
 * ftdiNodeList by serial: new serials get a fresh ProxOutputter, and vanished ones are closed and
 * removed. When the count query fails or reports no devices, every outputter is closed and both
 * lists are emptied. The proxSensors list is the lock object for both the refresh and
 * GetFTDIBySerial lookups.
 */
using FTD2XX_NET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using LogHandler;
using System.Diagnostics;
using ProximityHandler.ProxOutputters;

namespace ProximityHandler
{
    public sealed class ProxController
    {
        /// <summary>
        /// Volatile so that a thread passing the first null check in Instance sees the fully
        /// constructed object, not a partly published reference.
        /// </summary>
        private static volatile ProxController instance = null;
        private static object lockInstance = new object();

        public static ProxController Instance
        {
            get
            {
                // The first check skips the lock once the instance exists, and the second check
                // inside the lock stops two racing threads from each creating a controller.
                if (instance == null)
                {
                    lock (lockInstance)
                    {
                        if (instance == null)
                            instance = new ProxController();
                    }
                }

                return instance;
            }
        }

        private ProxSettings settings = new ProxSettings();
        private FTDI ftdi = new FTDI();

        /// <summary>
        /// Nodes accepted on the previous scan, used as the baseline for detecting plugged and
        /// unplugged serials.
        /// </summary>
        private List<FTDI.FT_DEVICE_INFO_NODE> ftdiNodeList = new List<FTDI.FT_DEVICE_INFO_NODE>();

        /// <summary>
        /// Returns the same list instance that the polling thread changes while holding
        /// lock(proxSensors).
        /// </summary>
        public List<ProxOutputter> ProxSensors { get { return proxSensors; } }
        private List<ProxOutputter> proxSensors = new List<ProxOutputter>();

        ProxController()
        {
            //listen for Dongle changes
            (new Thread(() =>
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Each scan starts about three seconds after the previous one started; a scan that
                // takes longer than that is followed immediately by the next.
                while (true)
                {
                    GetFTDIS();

                    while(sw.Elapsed.TotalSeconds < 3)
                        Thread.Sleep(200);

                    sw.Restart();
                }
            })
            { IsBackground = true, Priority = ThreadPriority.BelowNormal }).Start();
        }
        
        public ProxOutputter GetFTDIBySerial(string serial)
        {
            // A null or empty serial returns null at once, without taking the lock.
            if (string.IsNullOrEmpty(serial))
                return null;

            lock (proxSensors)
                return ProxSensors.FirstOrDefault(f => f.Serial.Equals(serial));
        }

        public void GetFTDIS()
        {
            uint ftdiDeviceCount = 0;
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;

            // Determine the number of FTDI devices connected to the machine
            ftStatus = ftdi.GetNumberOfDevices(ref ftdiDeviceCount);


            // The array size comes from the count query, so it is zero-length when that query
            // failed or found nothing.
            FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];

            // The lock covers the whole refresh, so GetFTDIBySerial blocks until the list has been
            // rebuilt.
            lock (proxSensors)
            try
            {
                // Populate our device list
                if (ftStatus == FTDI.FT_STATUS.FT_OK && ftdiDeviceCount > 0)
                {
                    ftStatus = ftdi.GetDeviceList(ftdiDeviceList);

                    if (ftStatus == FTDI.FT_STATUS.FT_OK)
                    {
                        //update ftdiNodeList
                        CreateDevicelist(ftdiDeviceList);
                    }
                }
                else
                {
                    // Reached both when the count query fails and when it reports zero devices, so
                    // every open outputter is closed either way.
                    ftdiNodeList.Clear();
                    ProxSensors.ForEach(p => p.Close());
                    ProxSensors.Clear();
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Log("FTDIController GetFTDIS: " + e);
            }
        }

        private void CreateDevicelist(FTDI.FT_DEVICE_INFO_NODE[] nodeList)
        {
            try
            {
                List<FTDI.FT_DEVICE_INFO_NODE> currentNode = new List<FTDI.FT_DEVICE_INFO_NODE>();

                foreach (FTDI.FT_DEVICE_INFO_NODE node in nodeList)
                {
                    // The description and type arrays are rebuilt for each node by casting 0 to
                    // n-1 to each enum, which assumes the enum values run contiguously from zero.
                    var FTDIDescriptions = new string[Enum.GetValues(typeof(FTDI_DESCRIPTIONS)).Length];
                    for (int i = 0; i < Enum.GetValues(typeof(FTDI_DESCRIPTIONS)).Length; i++)
                        FTDIDescriptions[i] = GetEnumDescription((FTDI_DESCRIPTIONS)i);

                    var FTDITypes = new string[Enum.GetValues(typeof(FTDI_TYPES)).Length];
                    for (int i = 0; i < Enum.GetValues(typeof(FTDI_TYPES)).Length; i++)
                        FTDITypes[i] = GetEnumDescription((FTDI_TYPES)i);

                    // The comparison is exact and case-sensitive: the device description must
                    // equal "IR Proximity Sensor", and the FT_DEVICE name must equal
                    // "FT_DEVICE_232R".
                    if (FTDIDescriptions.Contains(node.Description.ToString()) &&
                        FTDITypes.Contains(node.Type.ToString()))
                    {
                        // A matching device is kept when its handle equals HANDLE_READY or its
                        // serial was already tracked, so an unknown device with any other handle
                        // is skipped this round, while a known one stays tracked whatever its
                        // handle.
                        if (node.ftHandle != (IntPtr)DMXDefinitions.HANDLE_READY &&
                            ftdiNodeList.FirstOrDefault(s => s.SerialNumber.Equals(node.SerialNumber)) == null)
                            continue;

                        currentNode.Add(node);
                    }
                }

                // Only serials absent from the previous scan get a new outputter, so a device that
                // remains attached keeps its open connection and its reading history.
                foreach (FTDI.FT_DEVICE_INFO_NODE node in currentNode)
                    if (!ftdiNodeList.Select(n => n.SerialNumber).Contains(node.SerialNumber))
                        ProxSensors.Add(new ProxOutputter(settings, node.SerialNumber));

                foreach(FTDI.FT_DEVICE_INFO_NODE oldNode in ftdiNodeList)
                    if(!currentNode.Select(n => n.SerialNumber).Contains(oldNode.SerialNumber))
                    {
                        // If no outputter has this serial, unplugged is null, Close is skipped,
                        // and Remove(null) finds nothing to remove.
                        ProxOutputter unplugged = ProxSensors.FirstOrDefault(f => f.Serial.Equals(oldNode.SerialNumber));
                        if (unplugged != null) unplugged.Close();
                        ProxSensors.Remove(unplugged);
                    }
                    
                // The accepted nodes replace the baseline only after additions and removals,
                // because both loops compare against the previous scan.
                ftdiNodeList = currentNode;
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Log("FTDIController CreateDevicelist: " + e);
            }
        }

        /// <summary>
        /// Gets the description of an enumrator value from its definition
        /// </summary>
        private string GetEnumDescription(Enum value)
        {
            try
            {
                // For example, FTDI_TYPES.FT_DEVICE_232R yields its attribute text
                // "FT_DEVICE_232R", and a value without the attribute falls through to
                // value.ToString().
                FieldInfo fi = value.GetType().GetField(value.ToString());
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes != null && attributes.Length > 0)
                    return attributes[0].Description;
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Log("FTDIController GetEnumDescription: " + e);
            }

            return value.ToString();
        }
    }
}
