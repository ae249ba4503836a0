/*
 * Drives the device list store through a full cycle: load from a path that does not exist yet,
 * add, update, remove, save, reload, then load again by bare file name. It is in the broker
 * collection, so xunit runs it one at a time with the MQTT tests.
 */
using System;
using System.IO;
using Hardware;
using Xunit;

namespace Tests
{
    [Collection("broker")]
    public class DeviceStoreTests
    {
        [Fact]
        public void RoundTripThroughDeviceJson()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "device.json");
            // The file sits in a new temporary folder, so the first Load starts from an empty
            // list.
            DeviceStore.Load(file);
            Assert.Empty(DeviceStore.Devices);

            var relay = new DeviceMeta { Id = "R1", Type = "NetRelay", Ip = "127.0.0.1", Port = 502, BindPort = 0 };
            var scan = new DeviceMeta { Id = "S1", Type = "EWM", Ip = "127.0.0.1", Port = 9000, BindPort = 9001, ReciveTop = "S1Put" };
            DeviceStore.Add(relay);
            DeviceStore.Add(scan);
            // Adding a second entry with an Id already present throws.
            Assert.Throws<Exception>(() => DeviceStore.Add(new DeviceMeta { Id = "R1" }));
            DeviceStore.Update(relay, new DeviceMeta { Id = "R2", Type = "NetRelay", Ip = "127.0.0.2", Port = 503 });
            // relay's entry was replaced by R2, and a second update from relay to scan's taken Id
            // S1 throws.
            Assert.Throws<Exception>(() => DeviceStore.Update(relay, scan));
            DeviceStore.Remove(scan);
            // Removing an entry that is already gone throws.
            Assert.Throws<Exception>(() => DeviceStore.Remove(scan));
            DeviceStore.Save();

            // Reloading shows only the updated R2 was saved, with its new address and port.
            DeviceStore.Load(file);
            var only = Assert.Single(DeviceStore.Devices);
            Assert.Equal("R2", only.Id);
            Assert.Equal("127.0.0.2", only.Ip);
            Assert.Equal(503, only.Port);

            // A bare file name is read from the working folder.
            var folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetDirectoryName(file);
            try
            {
                // The working folder is switched to the file's folder first, and restored in
                // finally so other tests keep theirs.
                DeviceStore.Load("device.json");
                Assert.Equal("R2", Assert.Single(DeviceStore.Devices).Id);
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
        }
    }
}
