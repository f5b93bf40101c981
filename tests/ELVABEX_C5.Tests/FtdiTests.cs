/*
 * Tests FTDIController and ProxController against devices the test adds to and removes from
 * FTDI.Devices. Each AttachedDevice records every write together with its baud rate, and its
 * Answer method hands bytes back for the controller to read. After each change to the device list,
 * the test calls GetFTDIS to rescan. Attach, Detach and Writes all lock FTDI.Devices, so a copy is
 * never taken while the list changes. Proximity results arrive asynchronously, so WaitFor polls
 * for them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using FTD2XX_NET;
using FTDIHandler;
using ProximityHandler;
using Xunit;

namespace ELVABEX_C5.Tests
{
    [Collection("Shared singletons")]
    public class FtdiTests
    {
        private static FTDI.AttachedDevice Attach(string serial, string description)
        {
            // Each device is an FT232R, told apart only by its serial and description.
            var device = new FTDI.AttachedDevice(serial, description, FTDI.FT_DEVICE.FT_DEVICE_232R);
            lock (FTDI.Devices)
                FTDI.Devices.Add(device);
            return device;
        }

        private static void Detach(FTDI.AttachedDevice device)
        {
            lock (FTDI.Devices)
                FTDI.Devices.Remove(device);
        }

        private static FTDI.Written[] Writes(FTDI.AttachedDevice device)
        {
            // ToArray takes a snapshot under the lock, so the test reads a fixed set of writes.
            lock (FTDI.Devices)
                return device.Writes.ToArray();
        }

        /// <summary>
        /// Waits until the condition holds, or the time is up.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (ArgumentOutOfRangeException)
                {
                    // the reading list changed while it was read
                }
                // Polls every 5 ms. When the time is up it returns false, and the callers turn
                // that into a failed assertion.
                Thread.Sleep(5);
            }
            return false;
        }

        /// <summary>
        /// An answer of the proximity sensor: 0x55 0xAA, a 10-byte head with the data's length and type, the data.
        /// </summary>
        private static byte[] Answer(int type, byte[] data)
        {
            // The data length fills one byte, so data may be at most 255 bytes. The type is
            // little-endian in bytes 4–5. Answer(7, eight bytes) gives 20 bytes: 0x55 0xAA 0 0 8 0
            // 7 0 0 0 0 0, then the data.
            byte[] head = { 0, 0, (byte)data.Length, 0, (byte)type, (byte)(type >> 8), 0, 0, 0, 0 };
            return new byte[] { 0x55, 0xAA }.Concat(head).Concat(data).ToArray();
        }

        private static byte[] Reading(int value)
        {
            // The value is little-endian in data bytes 6–7, so 1200 = 0x04B0 gives 0xB0, 0x04.
            return Answer(7, new byte[] { 0, 0, 0, 0, 0, 0, (byte)value, (byte)(value >> 8) });
        }

        [Fact]
        public void UsbDmxDongleGetsTheFrame()
        {
            Assert.NotNull(FTDIController.Instance);
            Thread.Sleep(200);
            // Both a DMX dongle and a proximity sensor are attached. The test expects only the
            // dongle, found by its serial, among the outputters.
            var dongle = Attach("DMX-A1", "FT232R USB UART");
            var sensor = Attach("PROX-A1", "IR Proximity Sensor");
            try
            {
                FTDIController.Instance.GetFTDIS();
                var outputter = FTDIController.Instance.FTDIOutputters.Single(o => o.Serial == "DMX-A1");
                Assert.DoesNotContain(FTDIController.Instance.FTDIOutputters, o => o.Serial == "PROX-A1");

                byte[] frame = { 0, 10, 20, 30 };
                // SendPackage is expected to write twice. First it writes a single 0 at 51000
                // baud, which keeps the line low longer than one byte at 250000, the DMX512 rate.
                // Then it writes the frame itself at 250000.
                Assert.True(outputter.SendPackage(frame));
                var writes = Writes(dongle);
                Assert.Equal(2, writes.Length);
                Assert.Equal(new byte[] { 0 }, writes[0].Data);
                Assert.Equal(51000u, writes[0].BaudRate);
                Assert.Equal(frame, writes[1].Data);
                Assert.Equal(250000u, writes[1].BaudRate);

                Detach(dongle);
                // A rescan after the dongle is unplugged must drop its outputter.
                FTDIController.Instance.GetFTDIS();
                Assert.DoesNotContain(FTDIController.Instance.FTDIOutputters, o => o.Serial == "DMX-A1");
            }
            finally
            {
                // Detaching again in finally keeps the devices out of later tests even when an
                // assertion fails.
                Detach(dongle);
                Detach(sensor);
            }
        }

        [Fact]
        public void ProximitySensorReadsTheMeanOfItsLastReadings()
        {
            Assert.NotNull(ProxController.Instance);
            Thread.Sleep(200);
            var dongle = Attach("DMX-B1", "FT232R USB UART");
            var sensor = Attach("PROX-B1", "IR Proximity Sensor");
            try
            {
                ProxController.Instance.GetFTDIS();
                // ProxController is expected to take only the sensor and not the dongle.
                Assert.Null(ProxController.Instance.GetFTDIBySerial("DMX-B1"));
                var outputter = ProxController.Instance.GetFTDIBySerial("PROX-B1");
                Assert.NotNull(outputter);

                byte[] request = { 0x55, 0xAA, 0x0C, 0x00, 0x10, 0x00, 0x07, 0x00, 0x00, 0x00, 0x00, 0x00, 0x28, 0x00, 0x02, 0x00 };
                // The controller must poll the sensor with these bytes at 1,000,000 baud without
                // being asked. LastProxRead stays 0 until a reading arrives.
                Assert.True(WaitFor(() => Writes(sensor).Any(w => w.Data.SequenceEqual(request) && w.BaudRate == 1000000)));
                Assert.Equal(0, outputter.LastProxRead);

                // The 0xff answer must not count as a reading. Otherwise the wait would end on its
                // value and the 1200 check would fail.
                sensor.Answer(Answer(0xff, new byte[] { (byte)'o', (byte)'k', 0, 0, 0, 0, 0x10, 0x27 }));
                sensor.Answer(Reading(1200));
                Assert.True(WaitFor(() => outputter.LastProxRead != 0));
                Assert.Equal(1200, outputter.LastProxRead);

                // A 4000 followed by 30 readings of 1000 gives a mean of exactly 1000 only once
                // the 4000 has left the averaged window. So the window holds at most 30 readings.
                sensor.Answer(Reading(4000));
                for (int i = 0; i < 30; i++)
                    sensor.Answer(Reading(1000));
                Assert.True(WaitFor(() => outputter.LastProxRead == 1000));

                // An unplugged sensor is closed and polled no more
                Detach(sensor);
                ProxController.Instance.GetFTDIS();
                Assert.Null(ProxController.Instance.GetFTDIBySerial("PROX-B1"));
                Assert.False(sensor.IsOpen);
                Thread.Sleep(300);
                // Two write counts taken 300 ms apart must be equal, which shows that polling has
                // stopped.
                int polls = Writes(sensor).Length;
                Thread.Sleep(300);
                Assert.Equal(polls, Writes(sensor).Length);

                // So is every sensor once no device is left
                var other = Attach("PROX-B2", "IR Proximity Sensor");
                ProxController.Instance.GetFTDIS();
                Assert.True(other.IsOpen);
                // Both devices are removed before one single rescan, so that scan finds no device
                // at all.
                Detach(other);
                Detach(dongle);
                ProxController.Instance.GetFTDIS();
                Assert.False(other.IsOpen);
            }
            finally
            {
                Detach(dongle);
                Detach(sensor);
            }
        }
    }
}
