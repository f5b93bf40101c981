/*
 * Checks the model's setters that clamp or wrap values, the channel counts per device type, and
 * the messages that setting a DMXOutput channel sends. The tests share Messenger.Default and
 * CultureInfo.CurrentCulture, which is why the class joins the "Shared singletons" collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalaSoft.MvvmLight.Messaging;
using Model;
using Xunit;

namespace ELVABEX_C5.Tests
{
    [Collection("Shared singletons")]
    public class ModelTests
    {
        [Fact]
        public void ProximityDistancesStayInRangeAndOrdered()
        {
            var sensor = new OutputProximitySensor(Guid.NewGuid());

            // FarAwayDistance below 600 is raised to 600. CloseUpDistance above 2900 is lowered to
            // 2900.
            sensor.FarAwayDistance = 100;
            Assert.Equal(600, sensor.FarAwayDistance);
            sensor.CloseUpDistance = 5000;
            Assert.Equal(2900, sensor.CloseUpDistance);

            // FarAwayDistance must stay below CloseUpDistance. With close-up at 1500, a far-away
            // of 2000 becomes 1499. A close-up of 1000, set below that far-away, becomes 1500, one
            // above it.
            sensor.CloseUpDistance = 1500;
            sensor.FarAwayDistance = 2000;
            Assert.Equal(1499, sensor.FarAwayDistance);
            sensor.CloseUpDistance = 1000;
            Assert.Equal(1500, sensor.CloseUpDistance);
        }

        [Fact]
        public void DeviceChannelsFollowTheType()
        {
            // The channel count follows from the type alone: 3 for RGB, 1 for White, 0 for
            // ProxSensor.
            Assert.Equal(3, new Device(DeviceType.RGB).Channels);
            Assert.Equal(1, new Device(DeviceType.White).Channels);
            Assert.Equal(0, new Device(DeviceType.ProxSensor).Channels);
        }

        [Fact]
        public void DaySplitStartTimeStaysWithinADay()
        {
            var day = new DaySplit();

            // StartTime wraps into one day. −1 h 15 min becomes 23:15, and 23 h 60 min, which is
            // 24:00, becomes 00:00.
            day.StartTime = new TimeSpan(-1, 15, 0);
            Assert.Equal(new TimeSpan(23, 15, 0), day.StartTime);
            day.StartTime = new TimeSpan(23, 60, 0);
            Assert.Equal(TimeSpan.Zero, day.StartTime);
        }

        [Fact]
        public void TimeSplitStartDateMovesInto2016()
        {
            // The year is replaced by 2016, a leap year, so 29 February survives.
            var time = new TimeSplit() { StartDate = new DateTime(2024, 2, 29) };

            Assert.Equal(new DateTime(2016, 2, 29), time.StartDate);

            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // The default StartDate must be 1 January 2016 under a culture other than the
                // usual one. The culture is restored in finally because later code on the thread
                // reads it.
                CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
                Assert.Equal(new DateTime(2016, 1, 1), new TimeSplit().StartDate);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void DmxOutputValueSyncsLocalOrSelectedDevices()
        {
            var messages = new List<Messages>();
            // Collects every GenericMessage<Messages> sent through the shared Messenger.
            Messenger.Default.Register<GenericMessage<Messages>>(this, m => messages.Add(m.Content));
            var local = new DMXOutput(3, true);
            var selected = new DMXOutput(3);

            // Setting a channel on an output built with true must send SyncLocalDevices. The
            // one-argument constructor sends SyncSelectedDevices instead.
            local[1] = 17;
            selected[2] = 42;

            Assert.Equal(17, local[1]);
            Assert.Equal(42, selected[2]);
            Assert.Equal(new List<Messages>() { Messages.SyncLocalDevices, Messages.SyncSelectedDevices }, messages);
        }
    }
}
