/*
 * Reads TCP connections on background threads and hands each received chunk to an event, either as
 * a client that connects out or as a server that accepts devices. Client and server instances
 * register themselves in static dictionaries keyed by id once Connect or Start succeeds. Each
 * connection gets its own reader thread from Receiver, which raises the owner's TCPMessageReceived
 * with the id, a copy of the bytes and the connection to reply on. Stop and DisConnect close
 * sockets, and those reader threads then end.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Communicatn.TCP
{
    /// <summary>
    /// 对端：收到数据的那条连接，回复时用它发送
    /// </summary>
    public class TCPEndPoint
    {
        public TCPEndPoint(Socket socket)
        {
            Socket = socket;
        }

        public Socket Socket { get; private set; }
    }

    public class TCPMessageReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; set; }

        public TCPEndPoint End { get; set; }
    }

    public delegate void TCPMessageReceivedEventHandler(string id, TCPMessageReceivedEventArgs args);

    internal static class Receiver
    {
        /// <summary>
        /// 在后台线程中读取连接，直到对端关闭或连接被关闭
        /// </summary>
        public static void Run(string id, Socket socket, Func<TCPMessageReceivedEventHandler> handler)
        {
            new Thread(() =>
            {
                var buffer = new byte[4096];
                var end = new TCPEndPoint(socket);
                try
                {
                    int length;
                    // Receive returns 0 when the peer closes its side, which ends the loop; a
                    // locally closed socket makes Receive throw instead, and the outer catch ends
                    // the thread quietly.
                    while ((length = socket.Receive(buffer)) > 0)
                    {
                        // The 4096-byte buffer is reused by the next Receive, so each chunk is
                        // copied out; a 10-byte read yields a 10-byte array.
                        var data = new byte[length];
                        Array.Copy(buffer, data, length);
                        try
                        {
                            // A failing subscriber is swallowed here so reading continues with the
                            // next chunk.
                            handler()?.Invoke(id, new TCPMessageReceivedEventArgs { Data = data, End = end });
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
    }

    /// <summary>
    /// TCP客户端，按编号登记：Connect后ClientExist(编号)为真，DisConnect后释放
    /// </summary>
    public class TCPClientManager
    {
        /// <summary>
        /// Shared by every client instance and locked on itself, since ClientExist and DisConnect
        /// may run on other threads.
        /// </summary>
        private static readonly Dictionary<string, TCPClientManager> Clients = new Dictionary<string, TCPClientManager>();

        private readonly string id;

        public TCPClientManager(string id)
        {
            this.id = id;
        }

        public event TCPMessageReceivedEventHandler TCPMessageReceived;

        public Socket SocketClient { get; private set; }

        public static bool ClientExist(string id)
        {
            lock (Clients) return Clients.ContainsKey(id);
        }

        public void Connect(string ip, int port)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Parse(ip), port);
            SocketClient = socket;
            // Registration happens only after Connect succeeds, so a refused connection throws and
            // leaves the id unregistered; a later Connect with the same id replaces the entry.
            lock (Clients) Clients[id] = this;
            Receiver.Run(id, socket, () => TCPMessageReceived);
        }

        /// <summary>
        /// 发送；未连接或连接已断开时不发送
        /// </summary>
        public void Send(Msg msg, byte[] data)
        {
            try
            {
                // Before Connect, SocketClient is null, and the resulting exception is swallowed
                // along with socket errors.
                SocketClient.Send(data);
            }
            catch (Exception)
            {
            }
        }

        public void DisConnect()
        {
            lock (Clients)
            {
                // The entry is removed only while it still points to this instance, so
                // disconnecting an older client does not unregister a newer one with the same id.
                if (Clients.TryGetValue(id, out var client) && client == this) Clients.Remove(id);
            }
            if (SocketClient == null) return;
            try
            {
                // Shutdown can throw on a connection the peer already dropped; the catch lets
                // Close still run.
                SocketClient.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            SocketClient.Close();
        }
    }

    /// <summary>
    /// TCP服务端，接受设备连入；按编号登记，Stop（可由同编号的另一实例调用）停止监听并释放编号
    /// </summary>
    public class TCPServerManager
    {
        private static readonly Dictionary<string, TCPServerManager> Servers = new Dictionary<string, TCPServerManager>();

        private readonly string id;
        private TcpListener listener;
        private readonly List<Socket> peers = new List<Socket>();

        public TCPServerManager(string id)
        {
            this.id = id;
        }

        public event TCPMessageReceivedEventHandler TCPMessageReceived;

        public static bool ServerExist(string id)
        {
            lock (Servers) return Servers.ContainsKey(id);
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            // Registered only after listener.Start succeeds, so a port already in use throws
            // before the id is taken.
            lock (Servers) Servers[id] = this;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // AcceptSocket throws once the listener is stopped, which ends this accept
                        // thread.
                        var socket = listener.AcceptSocket();
                        // Locked because Stop clears this list from another thread.
                        lock (peers) peers.Add(socket);
                        Receiver.Run(id, socket, () => TCPMessageReceived);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Send(Msg msg, byte[] data, TCPEndPoint end)
        {
            // Unlike the client's Send, socket errors here reach the caller.
            end.Socket.Send(data);
        }

        public void Stop()
        {
            TCPServerManager running;
            lock (Servers)
            {
                // Stop acts on whichever instance is registered under the id, falling back to this
                // one; a fresh TCPServerManager("A").Stop() thus stops the server that Start
                // registered as "A".
                if (!Servers.TryGetValue(id, out running)) running = this;
                Servers.Remove(id);
            }
            running.listener?.Stop();
            lock (running.peers)
            {
                // Closing each accepted socket makes its reader thread leave its Receive loop.
                foreach (var socket in running.peers) socket.Close();
                running.peers.Clear();
            }
        }
    }
}
