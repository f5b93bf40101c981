using FTD2XX_NET;
using GalaSoft.MvvmLight;
using LogHandler;
using System;
using System.Diagnostics;
using System.Linq;

namespace FTDIHandler.Outputter {
    public class FTDIOutputter : ObservableObject {
        private static readonly object locker = new object();
        private bool enabled = true;
        public bool Enabled { get { return enabled; } set { enabled = value; RaisePropertyChanged("Enabled"); } }
        public string Serial { get; set; }
        FTD2XX_NET.FTDI ftdi = new FTD2XX_NET.FTDI();
        bool Initiated = false;
        FTDISettings s;
        public FTDIOutputter(FTDISettings _s, string _serial) {
            s = _s;
            Serial = _serial;
            FTDI.FT_STATUS f = FTDI.FT_STATUS.FT_OK;
            try {
                if (Serial != null) {
                    ftdi.Close();
                    f = ftdi.OpenBySerialNumber(Serial);
                    if (f == FTDI.FT_STATUS.FT_OK) f = ftdi.SetBaudRate(s.BaudRate);
                    if (f == FTDI.FT_STATUS.FT_OK) f = ftdi.SetDataCharacteristics(s.Databits, s.Stopbits, s.Parity);
                    if (f == FTDI.FT_STATUS.FT_OK) f = ftdi.SetFlowControl(s.FlowControl, 0, 0);
                    if (f == FTDI.FT_STATUS.FT_OK) f = ftdi.SetLatency(s.Latency);
                    if (f == FTDI.FT_STATUS.FT_OK) f = ftdi.SetRTS(s.RTS);
                    if (f == FTDI.FT_STATUS.FT_OK) f = ftdi.SetDTR(s.DTR);
                    if (f == FTDI.FT_STATUS.FT_OK) f = ftdi.SetTimeouts(s.Timeout, s.Timeout);
                }
            } catch (Exception e) { ErrorLog.Instance.Log("FTDIOutputter: " + e); }
            Initiated = f == FTDI.FT_STATUS.FT_OK;
        }
        void BreakSequence() {
            if (Initiated) {
                Stopwatch sw = new Stopwatch();
                uint bytesWritten = 0;
                byte[] databuffer = new byte[1];
                databuffer[0] = 0x00;
                try {
                    ftdi.Purge(s.Purge);
                    ftdi.SetBaudRate(s.BaudBreakRate);
                    ftdi.Write(databuffer, 1, ref bytesWritten);
                    sw.Start();
                    do {
                    } while (sw.Elapsed.TotalMilliseconds < 0.4);
                    sw.Stop();
                    ftdi.SetBaudRate(s.BaudRate);
                } catch (Exception e) { ErrorLog.Instance.Log("FTDIOutputter BreakSequence: " + e); }
            }
        }
        public bool SendPackage(byte[] bytes) {
            try {
                lock (locker) {
                    string serial;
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
                Initiated = false;
                ftdi.Close();
            }
        }
    }
    public enum SerialStatus { Error }
}
