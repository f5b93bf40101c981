/*
 * Round-trip tests for BinarySerializer's Serialize and DeSerialize. Each test writes into its own
 * temporary folder: xUnit makes a new instance per test, and Dispose deletes the folder
 * afterwards. The setup test builds a TimeSplit holding a week, a day and one output of each kind,
 * then checks every field after loading. The last test checks that loading gives null for a
 * missing file, a broken file, and a file holding a type from outside the setup.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BinaryHandler;
using Model;
using Xunit;

namespace ELVABEX_C5.Tests
{
    [Collection("Shared singletons")]
    public class SerializerTests : IDisposable
    {
        /// <summary>
        /// The folder ends with "/" because file names are appended to it directly, as in path +
        /// "broken.c5sgm".
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "ELVABEX_C5.Tests." + Guid.NewGuid()) + "/";

        public void Dispose()
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        [Fact]
        public void SetupSurvivesSaveAndLoad()
        {
            Guid light = Guid.NewGuid(), sensor = Guid.NewGuid(), qr = Guid.NewGuid(), group = Guid.NewGuid();
            var output = new OutputLight(light, 3);
            // UpdateValue takes the value first and the channel second: 200 goes to channel 0
            // here, and 40 to channel 2 of the second DMX frame.
            output.DMX[0].UpdateValue(200, 0);
            output.DMX.Add(new DMXOutput(3));
            output.DMX[1].UpdateValue(40, 2);
            output.UpdateCycleTime(7.5);
            // Both distances lie within 600–2900 and far-away is below close-up, so the clamping
            // leaves them as set.
            var prox = new OutputProximitySensor(sensor) { CloseUpDistance = 2500, FarAwayDistance = 900 };
            prox.OutputsToApply.Add(new OutputLight(light, 3));
            var sales = new QRSalesObject() { Headline = "Offer", Text = "Two for one", StayTime = 12, FadeTime = 3 };
            sales.OutputsToApply.Add(new OutputLight(light, 3));
            var qrOutput = new OutputQRSensor(qr);
            qrOutput.QRSalesObjects.Add(sales);
            var day = new DaySplit() { Name = "Evening", StartTime = new TimeSpan(18, 30, 0), GroupID = group, FadeInTime = 2.5 };
            day.Outputs = new ObservableCollection<Output>() { output, prox, qrOutput };
            var time = new TimeSplit() { Name = "Winter", StartDate = new DateTime(2016, 11, 1) };
            // A new TimeSplit already has one week, and its DayCollection already holds one day.
            // The added day therefore loads at index 1, and the default day's GroupID loads as
            // null.
            time.WeekCollection[0].WeekDays = new ObservableCollection<bool>() { true, false, true, false, true, false, true };
            time.WeekCollection[0].DayCollection.Add(day);

            // Serialize reports success with true. DeSerialize returns the rebuilt object.
            Assert.True(BinarySerializer.Instance.Serialize(path, "setup.c5sgm", time));
            var loaded = BinarySerializer.Instance.DeSerialize<TimeSplit>(path, "setup.c5sgm");

            Assert.Equal("Winter", loaded.Name);
            Assert.Equal(new DateTime(2016, 11, 1), loaded.StartDate);
            var week = loaded.WeekCollection.Single();
            Assert.Equal(new[] { true, false, true, false, true, false, true }, week.WeekDays);
            Assert.Equal(2, week.DayCollection.Count);
            var loadedDay = week.DayCollection[1];
            Assert.Equal(day.ID, loadedDay.ID);
            Assert.Equal("Evening", loadedDay.Name);
            Assert.Equal(new TimeSpan(18, 30, 0), loadedDay.StartTime);
            Assert.Equal(group, loadedDay.GroupID);
            Assert.Equal(2.5, loadedDay.FadeInTime);
            Assert.Null(week.DayCollection[0].GroupID);

            // The outputs must come back in their order and with their concrete types.
            var loadedOutput = Assert.IsType<OutputLight>(loadedDay.Outputs[0]);
            Assert.Equal(light, loadedOutput.DeviceRef);
            Assert.Equal(7.5, loadedOutput.CycleTime);
            // Channels that were never set are expected to load as 255.
            Assert.Equal(new byte[] { 200, 255, 255 }, Enumerable.Range(0, 3).Select(i => loadedOutput.DMX[0][i]));
            Assert.Equal(new byte[] { 255, 255, 40 }, Enumerable.Range(0, 3).Select(i => loadedOutput.DMX[1][i]));

            var loadedProx = Assert.IsType<OutputProximitySensor>(loadedDay.Outputs[1]);
            Assert.Equal(sensor, loadedProx.DeviceRef);
            Assert.Equal(2500, loadedProx.CloseUpDistance);
            Assert.Equal(900, loadedProx.FarAwayDistance);
            // Outputs nested in a sensor output or a sales object must keep their DeviceRef.
            Assert.Equal(light, loadedProx.OutputsToApply.Single().DeviceRef);

            var loadedQR = Assert.IsType<OutputQRSensor>(loadedDay.Outputs[2]);
            var loadedSales = loadedQR.QRSalesObjects.Single();
            Assert.Equal(sales.ID, loadedSales.ID);
            Assert.Equal("Offer", loadedSales.Headline);
            Assert.Equal("Two for one", loadedSales.Text);
            Assert.Equal(12, loadedSales.StayTime);
            Assert.Equal(3, loadedSales.FadeTime);
            Assert.Equal(light, loadedSales.OutputsToApply.Single().DeviceRef);
        }

        [Fact]
        public void LastShopPathSurvivesSaveAndLoad()
        {
            var last = new LastShopPath() { LastPath = "/shops/", LastName = "Main.c5sgm" };

            Assert.True(BinarySerializer.Instance.Serialize(path, "Settings.c5sgms", last));
            var loaded = BinarySerializer.Instance.DeSerialize<LastShopPath>(path, "Settings.c5sgms");

            Assert.Equal("/shops/", loaded.LastPath);
            Assert.Equal("Main.c5sgm", loaded.LastName);
        }

        /// <summary>
        /// A serializable Output from the test assembly, outside the model.
        /// </summary>
        [Serializable]
        private class ForeignOutput : Output
        {
            public Guid ID { get; } = Guid.NewGuid();
            public Guid DeviceRef { get; set; }
        }

        [Fact]
        public void MissingOrBrokenFileLoadsAsDefault()
        {
            Directory.CreateDirectory(path);
            // Four bytes that do not form a serialized stream.
            File.WriteAllBytes(path + "broken.c5sgm", new byte[] { 1, 2, 3, 4 });
            var foreign = new TimeSplit();
            foreign.WeekCollection[0].DayCollection[0].Outputs.Add(new ForeignOutput());
            // Saving the foreign type succeeds; only loading it has to fail.
            Assert.True(BinarySerializer.Instance.Serialize(path, "foreign.c5sgm", foreign));

            // A missing file, a broken file and a foreign type each load as null instead of
            // throwing.
            Assert.Null(BinarySerializer.Instance.DeSerialize<TimeSplit>(path, "missing.c5sgm"));
            Assert.Null(BinarySerializer.Instance.DeSerialize<TimeSplit>(path, "broken.c5sgm"));
            // A type that is neither the setup's own nor one that a setup holds is not loaded
            Assert.Null(BinarySerializer.Instance.DeSerialize<TimeSplit>(path, "foreign.c5sgm"));
        }
    }
}
