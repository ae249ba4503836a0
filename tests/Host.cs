/*
 * Helpers shared by the device tests: create and register a device by type and Id, feed it a
 * command, collect what it reports upward, and handle ports, sockets and timed waits. Create runs
 * the static ability load and the registry swap under one lock, since xunit may run test classes
 * in parallel. The waits throw plain exceptions on timeout instead of hanging a test.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Hardware;

namespace Tests
{
    /// <summary>
    /// Drives devices the way ServiceManager does: plug-ins from the SupportDevice section, instances from
    /// DeviceInstance, commands through DeviceAbility's method table, upward data from the "UpCmd"+Id handler.
    /// </summary>
    public static class Host
    {
        private static readonly object locker = new object();

        public static Device Create(string type, string id, int port = 0, int bindPort = 0, string ip = "127.0.0.1")
        {
            // Load runs on every Create; the lock keeps parallel callers from loading at the same
            // time.
            lock (locker) DeviceAbility.Load();
            // Topics derive from the Id: for Id L-qy they are L-qySend, L-qyPut and L-qyPlate.
            var device = DeviceInstance.CreateInstance(new DeviceMeta { Id = id, Type = type, Ip = ip, Port = port, BindPort = bindPort, SendTop = id + "Send", ReciveTop = id + "Put", plateNumTop = id + "Plate" });
            lock (locker)
            {
                // Removing first lets a test reuse an Id, because AddInstance refuses an Id
                // already present.
                DeviceInstance.RemoveInstance(id);
                DeviceInstance.AddInstance(device);
            }
            return device;
        }

        /// <summary>Collects what the device hands to its "UpCmd"+Id handler.</summary>
        public static BlockingCollection<string> Up(Device device)
        {
            var up = new BlockingCollection<string>();
            device.AddEventHandler<string>("UpCmd" + device.Id, s => up.Add(s));
            return up;
        }

        public static void Put(Device device, string msg)
        {
            // The command goes in through TopPutMsg from the type's method table, invoked on this
            // instance.
            DeviceAbility.Abilities[device.Type].Methods["TopPutMsg"].Invoke(device, new object[] { msg });
        }

        public static string Next(BlockingCollection<string> up, int ms = 5000)
        {
            Assert(up.TryTake(out var s, ms), "nothing reached the handler");
            return s;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read back and released for the
            // caller to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static byte[] Read(Socket socket, int count)
        {
            var data = new byte[count];
            socket.ReceiveTimeout = 5000;
            // Receive may return fewer bytes than asked for, so the loop keeps reading at offset n
            // until count bytes are in; the 5 s timeout throws instead of hanging.
            for (int n = 0; n < count;) n += socket.Receive(data, n, count - n, SocketFlags.None);
            return data;
        }

        public static void WaitFor(Func<bool> condition, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                // The condition is checked every 50 ms and the wait throws once the deadline
                // passes.
                Assert(DateTime.Now < end, "condition not met in time");
                Thread.Sleep(50);
            }
        }

        private static void Assert(bool ok, string what)
        {
            // Host does not reference xunit, so its failures surface as plain exceptions.
            if (!ok) throw new Exception(what);
        }
    }
}
