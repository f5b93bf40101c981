/*
 * Drives one FTDI adapter, opened by serial number, as a serial output that sends each packet
 * after a break. The constructor opens and configures the device from FTDISettings and records
 * success in Initiated. SendPackage checks that the device still answers, runs BreakSequence, then
 * writes the packet. One static lock serializes sending and closing across all instances.
 */
using FTD2XX_NET;
using GalaSoft.MvvmLight;
using LogHandler;
using System;
using System.Diagnostics;
using System.Linq;

namespace FTDIHandler.Outputter {
    public class FTDIOutputter : ObservableObject {
        /// <summary>
        /// Static, so a send on one device blocks sends and Close calls on every other outputter
        /// too.
        /// </summary>
        private static readonly object locker = new object();
        private bool enabled = true;
        public bool Enabled { get { return enabled; } set { enabled = value; RaisePropertyChanged("Enabled"); } }
        public string Serial { get; set; }
        FTD2XX_NET.FTDI ftdi = new FTD2XX_NET.FTDI();
        bool Initiated = false;
        FTDISettings settings;
        public FTDIOutputter(FTDISettings _settings, string _serial) {
            settings = _settings;
            Serial = _serial;
            FTDI.FT_STATUS status = FTDI.FT_STATUS.FT_OK;
            try {
                if (Serial != null) {
                    ftdi.Close();
                    // Each later setup step runs only while every earlier one returned FT_OK, so
                    // the first failure leaves Initiated false.
                    status = ftdi.OpenBySerialNumber(Serial);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetBaudRate(settings.BaudRate);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetDataCharacteristics(settings.Databits, settings.Stopbits, settings.Parity);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetFlowControl(settings.FlowControl, 0, 0);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetLatency(settings.Latency);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetRTS(settings.RTS);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetDTR(settings.DTR);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetTimeouts(settings.Timeout, settings.Timeout);
                }
            } catch (Exception e) { ErrorLog.Instance.Log("FTDIOutputter: " + e); }
            Initiated = status == FTDI.FT_STATUS.FT_OK;
        }
        void BreakSequence() {
            if (Initiated) {
                Stopwatch sw = new Stopwatch();
                uint bytesWritten = 0;
                byte[] databuffer = new byte[1];
                databuffer[0] = 0x00;
                try {
                    ftdi.Purge(settings.Purge);
                    // At 51000 baud, the start bit and eight zero bits of this single byte hold
                    // the line low for about 9/51000 s, roughly 176 µs, which is longer than at
                    // the normal rate.
                    ftdi.SetBaudRate(settings.BaudBreakRate);
                    ftdi.Write(databuffer, 1, ref bytesWritten);
                    sw.Start();
                    do {
                    } while (sw.Elapsed.TotalMilliseconds < 0.4);
                    sw.Stop();
                    ftdi.SetBaudRate(settings.BaudRate);
                } catch (Exception e) { ErrorLog.Instance.Log("FTDIOutputter BreakSequence: " + e); }
            }
        }
        public bool SendPackage(byte[] bytes) {
            try {
                lock (locker) {
                    string serial;
                    // Querying the serial number serves as a check that the device still responds;
                    // if it fails, nothing is written and false is returned.
                    if (ftdi.GetSerialNumber(out serial) == FTDI.FT_STATUS.FT_OK) {
                        uint bytesWritten = 0;
                        BreakSequence();
                        return ftdi.Write(bytes, bytes.Count(), ref bytesWritten) == FTDI.FT_STATUS.FT_OK;
                    }
                }
            } catch (Exception e) { ErrorLog.Instance.Log("FTDIOutputter SendPackage: " + e); }
            return false;
        }
        /// <summary>
        /// Closes the device, once it is no longer attached
        /// </summary>
        public void Close() {
            lock (locker) {
                // Clearing Initiated makes any later BreakSequence call do nothing.
                Initiated = false;
                ftdi.Close();
            }
        }
    }
    public enum SerialStatus { Error }
}
