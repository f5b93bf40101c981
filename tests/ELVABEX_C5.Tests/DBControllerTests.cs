/*
 * Checks that when DBController cannot connect, SyncSensors and SyncSales leave the lists they are
 * given untouched and GetChecked returns an empty result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using DBHandler;
using Model;
using Xunit;

namespace ELVABEX_C5.Tests
{
    public class DBControllerTests
    {
        [Fact]
        public void WithoutAServerNothingIsSynchronized()
        {
            // Binding to port 0 lets the system pick a free port. Stopping the listener at once
            // leaves a port where nothing should accept a connection, so Connect is expected to
            // fail within its 3 s Connect Timeout.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.False(DBController.Instance.Connect("Data Source=127.0.0.1," + port + ";Initial Catalog=ShopspotDB;Integrated Security=False;User ID=shop;Password=shop;Connect Timeout=3"));

            var devices = new List<Device>() { new Device(DeviceType.QRSensor) };
            var sales = new List<QRSalesObject>() { new QRSalesObject() { Headline = "Offer" } };
            DBController.Instance.SyncSensors(devices);
            DBController.Instance.SyncSales(devices[0].ID, sales);

            Assert.Single(devices);
            Assert.Single(sales);
            Assert.Equal("Offer", sales[0].Headline);
            Assert.Empty(DBController.Instance.GetChecked(devices[0].ID));
        }
    }
}
