/*
 * Binds a UDP port, receives datagrams on a background thread and raises UDPMessageReceived with
 * the id, the data and the sender's address and port. Instances register in a static dictionary
 * keyed by id when Start binds, and Stop looks up the registered instance for that id and closes
 * its port, which ends the receive thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Communicatn.UDP
{
    public class UDPMessageReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; set; }

        public string RemoteIP { get; set; }

        public int RemotePort { get; set; }
    }

    public delegate void UDPMessageReceivedEventHandler(string id, UDPMessageReceivedEventArgs args);

    /// <summary>
    /// UDP端点，按编号登记：Start绑定端口并接收，Stop（可由同编号的另一实例调用）关闭端口并释放编号
    /// </summary>
    public class UDPClientManager
    {
        private static readonly Dictionary<string, UDPClientManager> Clients = new Dictionary<string, UDPClientManager>();

        private readonly string id;
        private UdpClient udp;

        public UDPClientManager(string id)
        {
            this.id = id;
        }

        public event UDPMessageReceivedEventHandler UDPMessageReceived;

        public static bool ClientExist(string id)
        {
            lock (Clients) return Clients.ContainsKey(id);
        }

        public void Start(int bindPort)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Any, bindPort));
            lock (Clients) Clients[id] = this;
            // The thread keeps the client it was started with, even if a later Start on this
            // instance replaces udp.
            var socket = udp;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Reset on each pass because Receive fills it with the sender of the
                        // datagram just read.
                        var remote = new IPEndPoint(IPAddress.Any, 0);
                        // Throws once the client is closed, and the outer catch then ends the
                        // thread.
                        var data = socket.Receive(ref remote);
                        try
                        {
                            // A failing subscriber is swallowed so later datagrams are still
                            // received.
                            UDPMessageReceived?.Invoke(id, new UDPMessageReceivedEventArgs { Data = data, RemoteIP = remote.Address.ToString(), RemotePort = remote.Port });
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void SendTo(Msg msg, byte[] data, string ip, int port)
        {
            // Before Start, udp is null and the call throws to the caller.
            udp.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(ip), port));
        }

        public void Stop()
        {
            UDPClientManager running;
            lock (Clients)
            {
                // If no instance is registered for the id, Stop falls back to closing this
                // instance's own client.
                if (!Clients.TryGetValue(id, out running)) running = this;
                Clients.Remove(id);
            }
            running.udp?.Close();
        }
    }
}
