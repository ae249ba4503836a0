using System;
using System.Threading;
using Hardware;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        [Fact]
        public void AbilitiesListThePluginsOwnPublicMethods()
        {
            Host.Create("NetRelay", "C-ab");
            var methods = DeviceAbility.Abilities["NetRelay"].Methods;
            Assert.Contains("TopPutMsg", methods.Keys);
            Assert.Contains("manager_TCPMessageReceived", methods.Keys);
            Assert.DoesNotContain("AddEventHandller", methods.Keys);
            Assert.Contains(DeviceAbility.Devices, d => d.Name == "EWM" && d.Assembly == "Hardware.Scan.dll");
        }

        [Fact]
        public void InstancesAreKeyedById()
        {
            Host.Create("NetRelay", "C-x");
            Assert.Throws<Exception>(() => DeviceInstance.CreateInstance(new DeviceMeta { Id = "C-y", Type = "NoSuchDevice" }));
            var a = DeviceInstance.CreateInstance(new DeviceMeta { Id = "C-a", Type = "NetRelay", Ip = "127.0.0.1" });
            Assert.True(DeviceInstance.AddInstance(a));
            Assert.False(DeviceInstance.AddInstance(DeviceInstance.CreateInstance(new DeviceMeta { Id = "C-a", Type = "EWM" })));
            var b = DeviceInstance.CreateInstance(new DeviceMeta { Id = "C-b", Type = "EWM" });
            Assert.True(DeviceInstance.UpdateInstance("C-a", b));
            Assert.Null(DeviceInstance.GetInstance("C-a"));
            Assert.Same(b, DeviceInstance.GetInstance("C-b"));
            Assert.False(DeviceInstance.UpdateInstance("C-a", b));
            DeviceInstance.RemoveInstance("C-b");
        }

        [Fact]
        public void OnlineEventsFireOnChangeAndServiceEventsOnEverySet()
        {
            var device = Host.Create("NetRelay", "C-ev");
            int online = 0, offline = 0, start = 0;
            device.OnLine += () => Interlocked.Increment(ref online);
            device.OffLine += () => Interlocked.Increment(ref offline);
            device.OnStart += () => Interlocked.Increment(ref start);
            device.IsOnLine = true;
            device.IsOnLine = true;
            device.IsOnLine = false;
            device.Start();
            device.Start();
            Host.WaitFor(() => start == 2 && online == 1 && offline == 1);
            Thread.Sleep(200);
            Assert.Equal(1, online);
            Assert.Equal(2, start);
        }
    }
}
