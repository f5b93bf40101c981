/*
 * Each instance opens one FTDI device by serial number and applies the ProxSettings to it. If
 * every configuration call succeeds, it starts a background thread that repeatedly requests an ADC
 * reading and adds each one to a rolling window of 30 values, whose integer mean LastProxRead
 * returns. A request sends a break sequence (purge, then a zero byte at a lower baud rate), then a
 * fixed 16-byte frame, and Receive then scans for a 0x55 0xAA header and parses a length and a
 * reply code. The static locker serializes device access across all instances and Close, which
 * clears Initiated so the polling loop ends after its current pass.
 */
using FTD2XX_NET;
using LogHandler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace ProximityHandler.ProxOutputters
{
    public class ProxOutputter
    {
        private const int startBytes = 0xAA55;
        /// <summary>
        /// Maximum number of readings kept for averaging.
        /// </summary>
        private const int SIZE = 30;
        /// <summary>
        /// Static, so transfers on different devices also wait for one another.
        /// </summary>
        static readonly object locker = new object();

        /// <summary>
        /// Volatile because the polling thread reads it while Close clears it from another thread.
        /// </summary>
        volatile bool Initiated = false;

        public string Serial { get; set; }

        FTDI ftdi = new FTDI();
        ProxSettings settings;

        List<int> lastProxRead = new List<int>();

        Thread autoProxing;

        public ProxOutputter(ProxSettings _settings, string _serial)
        {
            settings = _settings;
            Serial = _serial;

            FTDI.FT_STATUS status = 0;
            try
            {
                if (Serial != null)
                {
                    ftdi.Close();

                    status = ftdi.OpenBySerialNumber(Serial);

                    // Each configuration step runs only while the previous one returned FT_OK, so
                    // status ends up holding the first failure code.
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetBaudRate(settings.BaudRate);

                    //Set data characteristics - Data bits, Stop bits,Parity
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetDataCharacteristics(settings.Databits, settings.Stopbits, settings.Parity);

                    //Set flow control
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetFlowControl(settings.FlowControl, 0x0, 0x0);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetLatency(settings.Latency);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetRTS(settings.RTS);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetDTR(settings.DTR);
                    if (status == FTDI.FT_STATUS.FT_OK) status = ftdi.SetTimeouts(settings.Timeout, settings.Timeout);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Log("ProxOutputter: " + e);
            }

            // After an exception, status still holds the code from the last call that finished,
            // and that code decides whether polling starts.
            Initiated = status == FTDI.FT_STATUS.FT_OK;

            if (Initiated)
            {
                autoProxing = new Thread(AutoProx);
                autoProxing.IsBackground = true;
                autoProxing.Priority = ThreadPriority.BelowNormal;
                autoProxing.Start();
            }
        }

        /// <summary>
        /// For example, LoByte(0x1234) gives 0x34 and HiByte(0x1234) gives 0x12.
        /// </summary>
        byte LoByte(int wParam)
        {
            return (byte)(wParam & 0x00ff);
        }

        byte HiByte(int wParam)
        {
            return (byte)((wParam / 256) & 0x00ff);
        }

        public int LastProxRead
        {
            get
            {
                // For example, readings 100, 101 and 103 sum to 304, and 304 / 3 = 101.33
                // truncates to 101; an empty window returns 0.
                lock (lastProxRead)
                {
                    if (lastProxRead.Count == 0)
                        return 0;
                    double t = 0;
                    for (int i = 0; i < lastProxRead.Count; i++)
                        t += lastProxRead[i];
                    return (int)(t / lastProxRead.Count);
                }
            }
            set
            {
                lock (lastProxRead)
                {
                    // Appending, then dropping the oldest when the count passes SIZE, keeps the
                    // window at 30 or fewer of the most recent readings.
                    lastProxRead.Add(value);
                    if (lastProxRead.Count > SIZE)
                    {
                        lastProxRead.Remove(lastProxRead.First());
                    }
                }
            }
        }

        /// <summary>
        /// Stops the polling and closes the device, once it is no longer attached
        /// </summary>
        public void Close()
        {
            // Taking locker means Close waits for any in-progress transfer on any instance, so the
            // device is not closed in the middle of a read or write.
            lock (locker)
            {
                Initiated = false;
                ftdi.Close();
            }
        }
        
        private void AutoProx()
        {
            // The wait below only matters when a request finishes in under 4 ms, because a request
            // that waits for a reply can take up to its 100 ms timeout.
            int msec = 4; //5000rpm/25hz -> 60rpm screen refresh, twice is good for measuring
            
            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (Initiated)
            {
                try
                {
                    // Any result that is not an int (null on timeout, short write or error) leaves
                    // the window unchanged.
                    object result = RequestADC(2, 100);
                    if (result is int)
                        LastProxRead = (int)result;
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Log("ProxOutputter AutoProx: " + e);
                }

                while (sw.Elapsed.TotalMilliseconds < msec)
                    Thread.Sleep(1);

                sw.Restart();
            }
        }

        public object RequestADC(byte id = 2, double timeout = 100)
        {
            try
            {
                // The break sequence also purges the device buffers, so stale bytes from an
                // earlier reply are not parsed as this one.
                BreakSequence();

                uint byteWritten = 0;

                byte[] buffer = new byte[16];

                lock (locker)
                {
                    //send request
                    buffer[0] = 0x55;
                    // Bytes 0 and 1 form the same 0x55 0xAA start pair that Receive looks for in
                    // replies.
                    buffer[1] = 0xAA;
                    buffer[2] = 0x0C;
                    buffer[3] = 0x00;
                    buffer[4] = 0x10;
                    buffer[5] = 0x00;
                    buffer[6] = 0x07;
                    buffer[7] = 0x00;
                    buffer[8] = 0x00;
                    buffer[9] = 0x00;
                    buffer[10] = 0x00;
                    buffer[11] = 0x00;
                    buffer[12] = 0x28;
                    buffer[13] = 0x00;
                    // Byte 14 carries the caller's id; AutoProx always passes 2.
                    buffer[14] = id;
                    buffer[15] = 0x00;

                    // The lock is released after the write, and Receive takes it again for each
                    // read attempt.
                    ftdi.Write(buffer, buffer.Count(), ref byteWritten);
                }

                //get it
                if (byteWritten == buffer.Count())
                    return Receive(timeout);
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Log("ProxOutputter RequestADC: " + e);
            }

            // Null signals a short write, a timeout or an exception.
            return null;
        }

        private object Receive(double timeout = 100)
        {
            // sw bounds the whole wait by timeout, while pace spaces attempts at least 5 ms apart;
            // the do-while makes at least one attempt even with a zero timeout.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Stopwatch pace = new Stopwatch();
            pace.Start();
            do
            {
                try
                {
                    lock (locker)
                    {
                        byte[] buffer = new byte[1];
                        uint n = 0;
                        // With the device timeouts set, a read that gets nothing leaves the byte
                        // as 0, which fails the 0x55 check and the loop retries.
                        ftdi.Read(buffer, (uint)buffer.Length, ref n);

                        if (buffer[0] == 0x55)
                        {
                            ftdi.Read(buffer, (uint)buffer.Length, ref n);
                            if (buffer[0] == 0xAA)
                            {
                                byte[] head = new byte[10];
                                ftdi.Read(head, (uint)head.Length, ref n);

                                n = 0;
                                // Payload length is the little-endian 16-bit value at head[2..3]
                                // minus the one at head[0..1]; for example 0x0C,0x00,0x20,0x00
                                // gives 32 - 12 = 20 bytes. A negative result makes the allocation
                                // throw, and the catch logs it before the loop retries.
                                byte[] data = new byte[(head[3] << 8) + head[2] - ((head[1] << 8) + head[0])];

                                for (int i = 0; i < data.Length; i++)
                                {
                                    byte[] b = new byte[1];
                                    ftdi.Read(b, (uint)b.Length, ref n);
                                    data[i] = b[0];
                                }
                                
                                // The reply code is little-endian in head[4..5]. A code of 0xff
                                // means the payload is text, which is traced, and the method
                                // returns null at once without retrying. Any code other than 0xff
                                // or 7 lets the loop keep scanning.
                                if (((head[5] << 8) + head[4]) == 0xff)
                                {
                                    Trace.WriteLine(Encoding.UTF8.GetString(data));
                                    return null;
                                }
                                else if (((head[5] << 8) + head[4]) == 7)
                                {
                                    // The reading is little-endian in data[6..7]; for example
                                    // 0x34, 0x12 gives 0x1234 = 4660. A payload shorter than 8
                                    // bytes throws here, and the catch logs it.
                                    ushort value = (ushort)((data[7] << 8) + data[6]);

                                    return (int)value;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Log("ProxOutputter Receive: " + e);
                }

                while (pace.Elapsed.TotalMilliseconds < 5)
                    Thread.Sleep(1);

                pace.Restart();
            }
            while (sw.Elapsed.TotalMilliseconds < timeout);
            // Reached when no 0xff or 7 reply arrived before the deadline.
            return null;
        }

        /// <summary>
        /// Runs entirely under locker so that no other transfer can interleave between the baud
        /// switch and its restore.
        /// </summary>
        private void BreakSequence()
        {
            Stopwatch sw = new Stopwatch();
            uint n = 0;
            byte[] b = new byte[1] { 0x00 };

            try
            {
                lock (locker)
                {
                    ftdi.Purge(settings.Purge);

                    // At the lower break baud rate each bit of the zero byte lasts longer on the
                    // line; with the defaults, 500000 against 1000000 makes it twice as long.
                    ftdi.SetBaudRate(settings.BaudBreakRate);
                    ftdi.Write(b, 1, ref n);

                    sw.Start();
                    // Busy-waits instead of calling Thread.Sleep, because the 0.4 ms wait is
                    // shorter than Sleep's millisecond granularity.
                    do
                    { }while(sw.Elapsed.TotalMilliseconds < 0.4);
                    sw.Stop();

                    ftdi.SetBaudRate(settings.BaudRate);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Instance.Log("ProxOutputter BreakSequence: " + e);
            }
        }
    }
}
