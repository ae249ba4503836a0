using LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Hardware
{
    /// <summary>
    /// 通信服务。根据设备类型初始化相应的通讯组件，对外提供统一的数据传输接口，已实现TCP及UDP，所有设备都可共享TCP套接字和监听UDP端口。
    /// </summary>
    public class Communication
    {
        /// <summary>
        /// 数据接收回调
        /// </summary>
        /// <param name="data">接收到的byte[]</param>
        public delegate void ReceiveDataCallback(byte[] data);

        /// <summary>
        /// 套接字字典，主要功能是共享tcp套接字
        /// </summary>
        public static Dictionary<string, Socket> SocketStore = new Dictionary<string, Socket>();

        //通讯协议
        public readonly ProtocolType ProtocolType;

        //套接字类型
        public readonly SocketType SocketType;
        private readonly string _storeKey;
        private Socket _socket;

        /// <summary>
        /// 节点
        /// </summary>
        private Device _device;

        /// <summary>
        /// 是否处于连接
        /// </summary>
        private bool _isConnected;

        //接收数据缓冲区
        private byte[] _receiveBuffer = new byte[4096];

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="device">节点</param>
        /// <param name="protocolType">通讯协议</param>
        public Communication(Device device, ProtocolType protocolType)
        {
            // Only the format of the address is checked here; no connection is attempted until
            // Connect is called.
            if (!IPAddress.TryParse(device.Ip, out IPAddress _)) throw new Exception("设备IP不是有效的IPv4地址");
            if (protocolType != ProtocolType.Udp && protocolType != ProtocolType.Tcp) throw new Exception("不支持该通讯协议，目前仅支持TCP和UDP");
            this._device = device;
            ProtocolType = protocolType;
            // The key is the protocol plus the device's address for TCP or the bound port for UDP,
            // e.g. Tcp10.0.0.5:502 or Udp6000, so every instance with the same key reuses one
            // socket from SocketStore.
            _storeKey = string.Format("{0}{1}", ProtocolType, ProtocolType == ProtocolType.Tcp ? _device.Ip + ":" + _device.Port : _device.BindPort.ToString());
            // Only Tcp and Udp get past the check above, so anything that is not Udp maps to
            // Stream.
            SocketType = ProtocolType == ProtocolType.Udp ? SocketType.Dgram : SocketType.Stream;
        }

        /// <summary>
        /// 连接设备
        /// </summary>
        public void Connect()
        {
            // A second call on a connected instance does nothing, so it never starts a second
            // pending receive on its own buffer.
            if (_isConnected) return;
            // Locking on a string literal relies on interning: every literal "socketstore_lock" is
            // the same object, so all instances share this lock.
            lock ("socketstore_lock")
            {
                // A socket already in the store is reused as is; only the first instance with a
                // given key creates and binds it.
                if (!SocketStore.TryGetValue(_storeKey, out _socket))
                {
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType, ProtocolType);
                    // Port 0 lets the system pick a free local port for TCP; UDP must bind
                    // BindPort so that devices can send to a known port.
                    var hostEndPoint = new IPEndPoint(IPAddress.Any, ProtocolType == ProtocolType.Tcp ? 0 : _device.BindPort);//为了省资源，TCP不监听固定端口
                    // Binding happens before the socket is published, so other instances never
                    // receive an unbound socket from the store.
                    _socket.Bind(hostEndPoint);
                    SocketStore.Add(_storeKey, _socket);
                }
            }
            try
            {
                var endPoint = new IPEndPoint(IPAddress.Parse(_device.Ip), _device.Port);
                EndPoint remotePoint = endPoint;
                // A shared TCP socket that is already connected is not connected again; the first
                // caller's remote endpoint is the one that stays in use.
                if (ProtocolType == ProtocolType.Tcp && !_socket.Connected) _socket.Connect(endPoint);
                // Each instance starts its own receive into its own buffer on the shared socket,
                // and ReceiveData re-arms it after every datagram or segment.
                _socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None, ref remotePoint, new AsyncCallback(ReceiveData), null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            // This is set only after the receive has started, so an exception above leaves the
            // instance disconnected and Connect can be retried.
            _isConnected = true;
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Disconnect()
        {
            if (!_isConnected) return;
            try
            {
                if (ProtocolType == ProtocolType.Tcp)
                {
                    // Only TCP sockets are disconnected, closed and dropped from the store; a UDP
                    // socket stays bound and stored for other devices on the same BindPort.
                    _socket.Disconnect(false);
                    _socket.Close();
                    lock ("socketstore_lock") SocketStore.Remove(_storeKey);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            _isConnected = false;
        }


        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data">数据</param>
        public void SendData(byte[] data)
        {
            if (!_isConnected) throw new Exception("设备未连接");

            // For UDP every send is addressed explicitly to the device's Ip and Port; for TCP the
            // connected socket already fixes the peer.
            var targetPoint = new IPEndPoint(IPAddress.Parse(_device.Ip), _device.Port);
            if (ProtocolType == ProtocolType.Udp)
            {
                _socket.SendTo(data, targetPoint);
            }
            else
            {
                _socket.Send(data, data.Length, SocketFlags.None);
            }
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="asyncResult"></param>
        private void ReceiveData(IAsyncResult asyncResult)
        {
            var remotePoint = new IPEndPoint(IPAddress.Any, 0);
            EndPoint remoteEndPoint = remotePoint;
            int length;
            // The sender's address and port are used to find the owning device, so the device's Ip
            // and Port must match what the peer actually sends from. A receive that ends because
            // the socket was closed or failed ends the loop; nothing may escape this callback.
            try
            {
                length = _socket.EndReceiveFrom(asyncResult, ref remoteEndPoint);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
            var targetEndPoint = (IPEndPoint)remoteEndPoint;
            var target = DeviceInstance.Instance.Values.FirstOrDefault(item => item.Ip == targetEndPoint.Address.ToString() && item.Port == targetEndPoint.Port);
            // Data is handed on only if it is non-empty, comes from a known device, and that
            // device's service is running; anything else is discarded.
            if (length > 0 && target != null && target.ServiceState)
            {
                // The data is copied out because _receiveBuffer is reused by the next receive,
                // which is started right after.
                var result = new byte[length];
                Array.Copy(_receiveBuffer, 0, result, 0, length);
                target.DataCallback?.Invoke(result);
            }
            // A TCP receive of zero bytes means the peer closed the connection: nothing more comes.
            if (length == 0 && ProtocolType == ProtocolType.Tcp) return;
            try
            {
                // Receiving is re-armed for every other result, including empty datagrams or
                // unmatched ones, so the loop continues until an exception occurs.
                _socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None, ref remoteEndPoint, new AsyncCallback(ReceiveData), null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// 状态检测
        /// </summary>
        private void CheckState()
        {
            var ping = new Ping();
            // This method polls until Disconnect clears _isConnected, with each pass waiting 3 s
            // after the ping. A ping failure or exception marks the device offline.
            while (_isConnected)
            {
                try
                {
                    var reply = ping.Send(_device.Ip);
                    _device.IsOnLine = reply.Status == IPStatus.Success;
                }
                catch (Exception)
                {
                    _device.IsOnLine = false;
                }
                Thread.Sleep(3000);//睡眠3000毫秒
            }
        }
    }
}
