/*
 * Starts UDP devices of each type on loopback and feeds them datagrams, checking what each passes
 * upward. The tests also check that datagrams from other ports are ignored and that stop, restart
 * and state checks behave. Each test opens a UdpClient that plays the device itself, binds the
 * device under test to a free port, and reads passed values through the queue that Host.Up
 * returns.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Hardware;
using Xunit;

namespace Tests
{
    public class UdpDeviceTests
    {
        private static void Send(UdpClient from, int bindPort, byte[] frame) => from.Send(frame, frame.Length, new IPEndPoint(IPAddress.Loopback, bindPort));

        /// <summary>
        /// Port 0 lets the operating system pick a free loopback port, read back with PortOf.
        /// </summary>
        private static UdpClient Device() => new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        private static int PortOf(UdpClient c) => ((IPEndPoint)c.Client.LocalEndPoint).Port;

        [Fact]
        public void ScannerPassesOnCodesFromItsOwnPortOnly()
        {
            var bindPort = Host.FreePort();
            using (var scanner = Device())
            using (var other = Device())
            {
                var ewm = Host.Create("EWM", "S-ewm", PortOf(scanner), bindPort);
                var up = Host.Up(ewm);
                ewm.Start();
                // This datagram comes from a socket other than the configured device port; only
                // QR-123 comes through, and the queue is empty afterwards.
                Send(other, bindPort, Encoding.ASCII.GetBytes("WRONG"));
                Send(scanner, bindPort, Encoding.ASCII.GetBytes("QR-123"));
                Assert.Equal("QR-123", Host.Next(up));
                Assert.Empty(up);
                Host.WaitFor(() => ewm.Message == "二维码：QR-123");
                ewm.Stop();
                // Stopping also removes the UDP client registered under the device id.
                Assert.False(Communicatn.UDP.UDPClientManager.ClientExist("S-ewm"));
            }
        }

        /// <summary>
        /// Each row gives a type, a frame and the expected reading as text, for example "12.34" for
        /// the Common frame.
        /// </summary>
        [Theory]
        [InlineData("Common", "\u0002   012340           \u0003", "12.34")]
        [InlineData("HengYuan", "0005200=", "25")]
        [InlineData("Net", "\u0002-001500xy\u0003\u0003", "-1.5")]
        public void WeighbridgeFrameGivesTonnes(string type, string frame, string tonnes)
        {
            var bindPort = Host.FreePort();
            using (var bridge = Device())
            using (var other = Device())
            {
                var device = Host.Create(type, "W-" + type, PortOf(bridge), bindPort);
                var up = Host.Up(device);
                device.Start();
                var bytes = Encoding.ASCII.GetBytes(frame);
                Send(other, bindPort, bytes);
                // A frame with one extra trailing byte comes from the right port, yet only one
                // reading arrives overall.
                Send(bridge, bindPort, Encoding.ASCII.GetBytes(frame + "0"));
                Send(bridge, bindPort, bytes);
                Assert.Equal(tonnes, Host.Next(up));
                Assert.Empty(up);

                device.Stop();
                // Restarting on the same bind port must receive again.
                device.Start();
                Send(bridge, bindPort, Encoding.ASCII.GetBytes(frame));
                Assert.Equal(tonnes, Host.Next(up));
                device.Stop();
            }
        }

        [Fact]
        public void CommonWeighbridgeFramingIsChecked()
        {
            var bindPort = Host.FreePort();
            using (var bridge = Device())
            {
                var device = Host.Create("Common", "W-frame", PortOf(bridge), bindPort);
                var up = Host.Up(device);
                device.Start();
                // This frame does not start with STX (0x02) and is not passed on; the correctly
                // framed one after it gives 0.5.
                Send(bridge, bindPort, Encoding.ASCII.GetBytes("X   099999           \u0003"));
                Send(bridge, bindPort, Encoding.ASCII.GetBytes("\u0002   000500           \u0003"));
                Assert.Equal("0.5", Host.Next(up));
                device.Stop();
            }
        }

        [Theory]
        [InlineData("EWM", "QR-back", "QR-back")]
        [InlineData("Common", "\u0002   001000           \u0003", "1")]
        public void PingBringsAStoppedDeviceBack(string type, string frame, string passed)
        {
            var bindPort = Host.FreePort();
            using (var from = Device())
            {
                var device = Host.Create(type, "P-" + type, PortOf(from), bindPort);
                var up = Host.Up(device);
                device.Start();
                device.Stop();
                Assert.False(device.IsOnLine);
                // CheckState on a stopped device brings it back online and running; the test polls
                // for both flags.
                device.CheckState();
                Host.WaitFor(() => device.IsOnLine && device.ServiceState);
                // After it comes back, frames pass as they did before.
                Send(from, bindPort, Encoding.ASCII.GetBytes(frame));
                Assert.Equal(passed, Host.Next(up));
                device.Stop();
            }
        }
    }
}
