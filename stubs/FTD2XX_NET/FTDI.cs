// Stand-in for FTDI's FTD2XX_NET wrapper of the D2XX driver and the USB devices behind it,
// which cannot be had here: only the members that ELVABEX C5 calls. The attached devices
// come from the static list Devices, which a test or a run fills.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FTD2XX_NET
{
    /// <summary>
    /// Keeps the state of each attached device in the shared Devices list, under its lock. An open
    /// instance records each write together with the last baud rate set on it. It reads back only
    /// the bytes that were queued with Answer.
    /// </summary>
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_BM = 0,
            FT_DEVICE_232R = 5,
            FT_DEVICE_UNKNOWN = 3
        }

        public class FT_DEVICE_INFO_NODE
        {
            public FT_DEVICE Type;
            public string SerialNumber;
            public string Description;
            public IntPtr ftHandle;
        }

        /// <summary>
        /// What was written to a device, with the baud rate then in force
        /// </summary>
        public class Written
        {
            public uint BaudRate;
            public byte[] Data;
        }

        /// <summary>
        /// A device on the USB bus: what is written to it, and the bytes queued for it to answer
        /// </summary>
        public class AttachedDevice
        {
            public AttachedDevice(string serialNumber, string description, FT_DEVICE type)
            {
                SerialNumber = serialNumber;
                Description = description;
                Type = type;
            }

            public string SerialNumber { get; private set; }
            public string Description { get; private set; }
            public FT_DEVICE Type { get; private set; }
            public bool IsOpen { get; internal set; }
            public List<Written> Writes { get; } = new List<Written>();
            public Queue<byte> Answers { get; } = new Queue<byte>();

            /// <summary>
            /// Queues bytes for the device to answer
            /// </summary>
            public void Answer(params byte[] bytes)
            {
                lock (Devices)
                {
                    foreach (byte b in bytes)
                        Answers.Enqueue(b);
                }
            }
        }

        /// <summary>
        /// The devices attached to this machine
        /// </summary>
        public static readonly List<AttachedDevice> Devices = new List<AttachedDevice>();

        private AttachedDevice device;
        private uint baudRate;

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            lock (Devices)
                devcount = (uint)Devices.Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            lock (Devices)
            {
                for (int i = 0; i < devicelist.Length && i < Devices.Count; i++)
                {
                    devicelist[i] = new FT_DEVICE_INFO_NODE()
                    {
                        Type = Devices[i].Type,
                        SerialNumber = Devices[i].SerialNumber,
                        Description = Devices[i].Description,
                        ftHandle = Devices[i].IsOpen ? (IntPtr)(i + 1) : IntPtr.Zero
                    };
                }
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            lock (Devices)
            {
                device = Devices.FirstOrDefault(d => d.SerialNumber == serialnumber);
                if (device == null)
                    return FT_STATUS.FT_DEVICE_NOT_FOUND;
                device.IsOpen = true;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            lock (Devices)
            {
                if (device != null)
                    device.IsOpen = false;
                device = null;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetSerialNumber(out string SerialNumber)
        {
            SerialNumber = device?.SerialNumber;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (device == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            lock (Devices)
                device.Writes.Add(new Written() { BaudRate = baudRate, Data = dataBuffer.Take(numBytesToWrite).ToArray() });
            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            if (device == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            lock (Devices)
            {
                // Unlike the D2XX Read, which waits for the requested count until the read timeout
                // runs out, this returns at once with only the bytes already queued, possibly
                // none.
                while (numBytesRead < numBytesToRead && device.Answers.Count > 0)
                    dataBuffer[numBytesRead++] = device.Answers.Dequeue();
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            baudRate = BaudRate;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// This setter and the ones below it up to SetTimeouts ignore their arguments and always
        /// report FT_OK. The driver would apply each setting to the device.
        /// </summary>
        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity)
        {
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetFlowControl(ushort FlowControl, byte Xon, byte Xoff)
        {
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetLatency(byte Latency)
        {
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetRTS(bool Enable)
        {
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetDTR(bool Enable)
        {
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout)
        {
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// The driver's Purge clears the receive and transmit buffers as the mask asks. In this
        /// stub it does nothing, so bytes queued by Answer are still there.
        /// </summary>
        public FT_STATUS Purge(uint purgemask)
        {
            return FT_STATUS.FT_OK;
        }
    }
}
