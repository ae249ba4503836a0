/*
 * Checks the core pieces the device plug-ins rely on: the ability table built from plug-in
 * assemblies, the Id-keyed instance registry, the online and service events, the device-list and
 * ability loaders' guards, and the Communication wrapper over TCP and UDP. Most tests build
 * devices through Host.Create, which loads the abilities and replaces any instance holding the
 * same Id, so Ids can be reused between tests. Tests that need statics in their unloaded state run
 * inside a throwaway application domain through InFreshDomain. The socket tests bind listeners and
 * clients on loopback ports and check the bytes end to end.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
            // Creating a device makes sure the ability table is loaded; the instance itself is not
            // used afterwards.
            Host.Create("NetRelay", "C-ab");
            var methods = DeviceAbility.Abilities["NetRelay"].Methods;
            // The method table holds the plug-in's public methods, event handler methods among
            // them, but the test expects AddEventHandler, which every device has, to be left out.
            Assert.Contains("TopPutMsg", methods.Keys);
            Assert.Contains("manager_TCPMessageReceived", methods.Keys);
            Assert.DoesNotContain("AddEventHandler", methods.Keys);
            // The device list also names types from other assemblies, such as EWM from
            // Hardware.Scan.dll, so loading reaches beyond the assembly NetRelay lives in.
            Assert.Contains(DeviceAbility.Devices, d => d.Name == "EWM" && d.Assembly == "Hardware.Scan.dll");
        }

        [Fact]
        public void InstancesAreKeyedById()
        {
            Host.Create("NetRelay", "C-x");
            // An unknown Type makes CreateInstance throw instead of returning an empty result.
            Assert.Throws<Exception>(() => DeviceInstance.CreateInstance(new DeviceMeta { Id = "C-y", Type = "NoSuchDevice" }));
            var a = DeviceInstance.CreateInstance(new DeviceMeta { Id = "C-a", Type = "NetRelay", Ip = "127.0.0.1" });
            Assert.True(DeviceInstance.AddInstance(a));
            // AddInstance returns false for an Id already present, whatever the new instance's
            // Type is, and keeps the first entry.
            Assert.False(DeviceInstance.AddInstance(DeviceInstance.CreateInstance(new DeviceMeta { Id = "C-a", Type = "EWM" })));
            var b = DeviceInstance.CreateInstance(new DeviceMeta { Id = "C-b", Type = "EWM" });
            // UpdateInstance re-keys the entry: the instance under C-a is replaced by b and stored
            // under b's own Id, so the lookup by C-a then finds nothing.
            Assert.True(DeviceInstance.UpdateInstance("C-a", b));
            Assert.Null(DeviceInstance.GetInstance("C-a"));
            Assert.Same(b, DeviceInstance.GetInstance("C-b"));
            // With C-a gone, a second update of it reports false.
            Assert.False(DeviceInstance.UpdateInstance("C-a", b));
            // A new Id that another instance holds is refused, and the old entry stays.
            Assert.False(DeviceInstance.UpdateInstance("C-b", DeviceInstance.CreateInstance(new DeviceMeta { Id = "C-x", Type = "EWM" })));
            Assert.Same(b, DeviceInstance.GetInstance("C-b"));
            // The registry is static and shared, so C-b is removed before other tests see it.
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
            // OnLine fires only when IsOnLine changes: the two sets to true give one OnLine, and
            // the set to false gives one OffLine.
            device.IsOnLine = true;
            device.IsOnLine = true;
            device.IsOnLine = false;
            // OnStart fires on each Start call, even while already started, so two calls are
            // expected to give two events.
            device.Start();
            device.Start();
            // The counters use Interlocked and are awaited by polling, because the handlers may
            // run on other threads.
            Host.WaitFor(() => start == 2 && online == 1 && offline == 1);
            // The extra pause lets any late duplicate event arrive before the counts are checked.
            Thread.Sleep(200);
            Assert.Equal(1, online);
            Assert.Equal(2, start);
        }
    

        /// <summary>Runs a check in a fresh application domain: new statics, and the given config file.</summary>
        private static void InFreshDomain(CrossAppDomainDelegate check, string config = null)
        {
            // Copying the current setup keeps its application base, so the same assemblies resolve
            // in the new domain; only the config file is swapped, and only when one is given.
            var setup = AppDomain.CurrentDomain.SetupInformation;
            if (config != null) setup.ConfigurationFile = config;
            var domain = AppDomain.CreateDomain("fresh", null, setup);
            try
            {
                // The delegate runs inside the new domain, so the static classes it touches start
                // with nothing loaded.
                domain.DoCallBack(check);
            }
            finally
            {
                // Unloading in finally drops the domain and its statics even when the check
                // throws.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void SaveBeforeLoadIsRefused()
        {
            // In the fresh domain no device list has been loaded yet, so Save has to throw with
            // the expected message text.
            InFreshDomain(() => Assert.Equal("未加载设备列表文件", Assert.Throws<Exception>(() => DeviceStore.Save()).Message));
        }

        [Fact]
        public void LoadRefusesATypeThatIsNotADevice()
        {
            var config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            // The copied config gets one extra entry right after the clear element, naming
            // DeviceMeta, which does not derive from Device; Load must refuse it with a message
            // naming Hardware.Device.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("<clear />", "<clear /><add name=\"Meta\" assembly=\"Hardware.dll\" ns=\"Hardware.DeviceMeta\" />"));
            InFreshDomain(() => Assert.Contains("不是派生于Hardware.Device", Assert.Throws<Exception>(() => DeviceAbility.Load()).Message), config);
        }

        [Fact]
        public void CommunicationGivesEachTcpDeviceItsOwnConnection()
        {
            var board = new TcpListener(IPAddress.Any, Host.FreePort());
            board.Start();
            var port = ((IPEndPoint)board.LocalEndpoint).Port;
            var a = new Communication(Host.Create("NetRelay", "C-tcp-a", port), ProtocolType.Tcp);
            var b = new Communication(Host.Create("NetRelay", "C-tcp-b", port, ip: "127.0.0.2"), ProtocolType.Tcp);
            a.Connect();
            b.Connect();
            Host.WaitFor(() => board.Pending(), 3000);
            var first = board.AcceptSocket();
            Host.WaitFor(() => board.Pending(), 3000);
            var second = board.AcceptSocket();
            // The local endpoint of an accepted socket is the address the client dialed, which
            // tells which connection belongs to b.
            var toB = ((IPEndPoint)first.LocalEndPoint).Address.ToString() == "127.0.0.2" ? first : second;
            try
            {
                // The byte sent through b arrives on b's socket, showing each Communication holds
                // a separate connection.
                b.SendData(new byte[] { 7 });
                Assert.Equal(new byte[] { 7 }, Host.Read(toB, 1));
                // The device closing its end ends the receive; it does not spin.
                toB.Shutdown(SocketShutdown.Both);
                // Process CPU time is measured across one idle second; less than 500 ms of it
                // shows the receive side stopped after the close.
                var cpu = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
                Thread.Sleep(1000);
                Assert.True(System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - cpu < TimeSpan.FromMilliseconds(500));
            }
            finally
            {
                // Both accepted sockets and the listener are closed even when an assertion fails.
                first.Close();
                second.Close();
                board.Stop();
            }
        }

        [Fact]
        public void CommunicationHandsUdpDataFromTheDeviceToItsCallbackWhileItsServiceRuns()
        {
            // Both devices bind this same local port, and each device's Port names the peer it
            // talks to.
            var bindPort = Host.FreePort();
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var runningPeer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var device = Host.Create("NetRelay", "C-udp", ((IPEndPoint)peer.Client.LocalEndPoint).Port, bindPort);
                // A running device on the same port: the socket hands datagrams on in order, so its datagram,
                // sent second, comes first only if the stopped device's was dropped.
                var running = Host.Create("NetRelay", "C-udp-running", ((IPEndPoint)runningPeer.Client.LocalEndPoint).Port, bindPort);
                var got = new System.Collections.Concurrent.BlockingCollection<byte[]>();
                // Both devices get the same collector as their data callback, set through
                // reflection, so one queue shows whose datagram came first.
                foreach (var d in new[] { device, running }) typeof(Device).GetProperty("DataCallback").SetValue(d, new Communication.ReceiveDataCallback(got.Add));
                running.Start();
                // device is not started yet while running is, so only running's datagrams should
                // pass.
                var communication = new Communication(device, ProtocolType.Udp);
                communication.Connect();
                var to = new IPEndPoint(IPAddress.Loopback, bindPort);
                peer.Send(new byte[] { 1, 2 }, 2, to);
                runningPeer.Send(new byte[] { 9 }, 1, to);
                // The first item being running's single byte 9 shows that peer's earlier datagram
                // 1,2 was dropped.
                Assert.True(got.TryTake(out var first, 5000));
                Assert.Equal(new byte[] { 9 }, first);
                // Once started, device's datagrams from peer reach the callback.
                device.Start();
                peer.Send(new byte[] { 3, 4 }, 2, to);
                Assert.True(got.TryTake(out var data, 5000));
                Assert.Equal(new byte[] { 3, 4 }, data);
                communication.SendData(new byte[] { 5 });
                var from = new IPEndPoint(IPAddress.Any, 0);
                peer.Client.ReceiveTimeout = 5000;
                // The reply leaves from the bound port, so the peer sees bindPort as its source.
                Assert.Equal(new byte[] { 5 }, peer.Receive(ref from));
                Assert.Equal(bindPort, from.Port);
            }
        }
    }
}
