// Stand-in for the MQTTnet 3.x client (not served for net48 here), written from Mqtt.MqttClit's calls: a small
// MQTT 3.1/3.1.1 client over TCP (connect with will message and login, keep-alive pings, QoS 0 publish,
// subscribe, unsubscribe, received publishes handed to the received-handler, the disconnected-handler raised
// when the connection drops or a connect fails, and before a disconnect completes, reconnect with the same
// options, disconnect). Topics subscribed while the client is not connected are sent when it connects, and
// again after every reconnect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Receiving;

namespace MQTTnet
{
    public class MqttFactory
    {
        /// <summary>
        /// Returns this stub's concrete MqttClient, where the MQTTnet 3.x factory returns the
        /// IMqttClient interface.
        /// </summary>
        public Client.MqttClient CreateMqttClient()
        {
            return new Client.MqttClient();
        }
    }
}

namespace MQTTnet.Client
{
    public class MqttClient
    {
        private readonly object locker = new object();
        private readonly HashSet<string> topics = new HashSet<string>();
        private MqttClientOptions options;
        private TcpClient tcp;
        private Timer keepAlive;
        private bool disconnecting;
        private ushort packetId;

        public MqttClientConnectedHandlerDelegate ConnectedHandler { get; set; }

        public MqttClientDisconnectedHandlerDelegate DisconnectedHandler { get; set; }

        public MqttApplicationMessageReceivedHandlerDelegate ApplicationMessageReceivedHandler { get; set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Returns a plain Task and lets a socket or IO error, or a refused CONNACK, surface as
        /// that exception; MQTTnet 3.x's ConnectAsync yields an authenticate result and throws its
        /// own MQTT exception types.
        /// </summary>
        public Task ConnectAsync(MqttClientOptions options)
        {
            this.options = options;
            return Task.Run(() => Open());
        }

        public Task ReconnectAsync()
        {
            return Task.Run(() => Open());
        }

        public Task DisconnectAsync()
        {
            return Run(() =>
            {
                bool wasConnected;
                lock (locker)
                {
                    disconnecting = true;
                    wasConnected = IsConnected;
                    if (IsConnected) TryWrite(new byte[] { 0xE0, 0 });
                    Close();
                }
                try
                {
                    DisconnectedHandler?.Handle(new MqttClientDisconnectedEventArgs { ClientWasConnected = wasConnected });
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// With QoS 1 or 2 this adds a packet id but waits for no acknowledgement and never
        /// resends; MQTTnet 3.x completes such a publish only after the broker's PUBACK or PUBCOMP.
        /// </summary>
        public Task PublishAsync(MqttApplicationMessage message)
        {
            return Run(() =>
            {
                var body = new MemoryStream();
                WriteString(body, message.Topic);
                var qos = (int)message.QualityOfServiceLevel;
                if (qos > 0) WriteId(body);
                var payload = message.Payload ?? new byte[0];
                body.Write(payload, 0, payload.Length);
                Send(0x30 | (qos << 1) | (message.Retain ? 1 : 0), body);
            });
        }

        /// <summary>
        /// MQTTnet 3.x's MqttClient throws when not connected and does not resubscribe after a
        /// reconnect. This stub instead keeps the topic, sends it when connected and resends every
        /// kept topic on each connect; it always asks for QoS 0 and does not wait for the SUBACK.
        /// </summary>
        public Task SubscribeAsync(string topic)
        {
            return Run(() =>
            {
                lock (locker)
                {
                    topics.Add(topic);
                    if (IsConnected) SendTopic(0x82, topic, true);
                }
            });
        }

        public Task UnsubscribeAsync(string topic)
        {
            return Run(() =>
            {
                lock (locker)
                {
                    topics.Remove(topic);
                    if (IsConnected) SendTopic(0xA2, topic, false);
                }
            });
        }

        /// <summary>Does the work on the caller's thread, so that calls go out in the order they are made.</summary>
        private static Task Run(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        private void Open()
        {
            var client = new TcpClient();
            try
            {
                client.Connect(options.ChannelOptions.Server, options.ChannelOptions.Port ?? 1883);
                var stream = client.GetStream();
                var body = new MemoryStream();
                var v310 = options.ProtocolVersion == Formatter.MqttProtocolVersion.V310;
                WriteString(body, v310 ? "MQIsdp" : "MQTT");
                body.WriteByte((byte)options.ProtocolVersion);
                var will = options.WillMessage;
                var login = options.Credentials;
                int flags = (options.CleanSession ? 0x02 : 0) | (will == null ? 0 : 0x04 | ((int)will.QualityOfServiceLevel << 3) | (will.Retain ? 0x20 : 0))
                    | (login?.Username == null ? 0 : 0x80) | (login?.Password == null ? 0 : 0x40);
                body.WriteByte((byte)flags);
                var keepAliveSeconds = (int)options.KeepAlivePeriod.TotalSeconds;
                body.WriteByte((byte)(keepAliveSeconds >> 8));
                body.WriteByte((byte)keepAliveSeconds);
                WriteString(body, options.ClientId);
                if (will != null)
                {
                    WriteString(body, will.Topic);
                    WriteBytes(body, will.Payload ?? new byte[0]);
                }
                if (login?.Username != null) WriteString(body, login.Username);
                if (login?.Password != null) WriteBytes(body, login.Password);
                var packet = Packet(0x10, body);
                stream.Write(packet, 0, packet.Length);
                var ack = ReadPacket(stream, out var type);
                if (type != 0x20 || ack.Length < 2 || ack[1] != 0) throw new IOException("MQTT connect refused, return code " + (ack.Length > 1 ? ack[1] : -1));
                lock (locker)
                {
                    Close();
                    tcp = client;
                    disconnecting = false;
                    IsConnected = true;
                    foreach (var topic in topics) SendTopic(0x82, topic, true);
                    var period = TimeSpan.FromMilliseconds(Math.Max(1000, options.KeepAlivePeriod.TotalMilliseconds * 3 / 4));
                    keepAlive = new Timer(_ => TryWrite(new byte[] { 0xC0, 0 }), null, period, period);
                }
                new Thread(() => Read(client)) { IsBackground = true }.Start();
                ConnectedHandler?.Handle(new MqttClientConnectedEventArgs());
            }
            catch (Exception e)
            {
                client.Close();
                RaiseDisconnected(false, e);
                throw;
            }
        }

        private void Read(TcpClient client)
        {
            Exception error = null;
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    var body = ReadPacket(stream, out var type);
                    // Incoming QoS 1 or 2 publishes are handed on without the PUBACK or PUBREC
                    // that MQTTnet 3.x sends back.
                    if ((type & 0xF0) != 0x30) continue;
                    var topicLength = (body[0] << 8) | body[1];
                    var start = 2 + topicLength + (((type >> 1) & 3) > 0 ? 2 : 0);
                    var payload = new byte[body.Length - start];
                    Array.Copy(body, start, payload, 0, payload.Length);
                    var message = new MqttApplicationMessage { Topic = Encoding.UTF8.GetString(body, 2, topicLength), Payload = payload };
                    try
                    {
                        ApplicationMessageReceivedHandler?.Handle(new MqttApplicationMessageReceivedEventArgs { ApplicationMessage = message });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            lock (locker)
            {
                if (tcp != client || disconnecting) return;
                Close();
            }
            RaiseDisconnected(true, error);
        }

        private void RaiseDisconnected(bool wasConnected, Exception e)
        {
            var handler = DisconnectedHandler;
            if (handler == null) return;
            new Thread(() =>
            {
                try
                {
                    handler.Handle(new MqttClientDisconnectedEventArgs { ClientWasConnected = wasConnected, Exception = e });
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        private void Close()
        {
            IsConnected = false;
            keepAlive?.Dispose();
            keepAlive = null;
            tcp?.Close();
            tcp = null;
        }

        private void SendTopic(int header, string topic, bool subscribe)
        {
            var body = new MemoryStream();
            WriteId(body);
            WriteString(body, topic);
            if (subscribe) body.WriteByte(0);
            Send(header, body);
        }

        private void Send(int header, MemoryStream body)
        {
            lock (locker)
            {
                if (!IsConnected) throw new InvalidOperationException("The MQTT client is not connected.");
                var packet = Packet(header, body);
                tcp.GetStream().Write(packet, 0, packet.Length);
            }
        }

        private void TryWrite(byte[] packet)
        {
            try
            {
                lock (locker) tcp?.GetStream().Write(packet, 0, packet.Length);
            }
            catch (Exception)
            {
                lock (locker) tcp?.Close();
            }
        }

        private void WriteId(MemoryStream body)
        {
            packetId = (ushort)(packetId % 65535 + 1);
            body.WriteByte((byte)(packetId >> 8));
            body.WriteByte((byte)packetId);
        }

        private static void WriteString(MemoryStream body, string text)
        {
            WriteBytes(body, Encoding.UTF8.GetBytes(text ?? ""));
        }

        private static void WriteBytes(MemoryStream body, byte[] bytes)
        {
            body.WriteByte((byte)(bytes.Length >> 8));
            body.WriteByte((byte)bytes.Length);
            body.Write(bytes, 0, bytes.Length);
        }

        private static byte[] Packet(int header, MemoryStream body)
        {
            var packet = new MemoryStream();
            packet.WriteByte((byte)header);
            var length = (int)body.Length;
            do
            {
                var digit = length % 128;
                length /= 128;
                packet.WriteByte((byte)(length > 0 ? digit | 0x80 : digit));
            } while (length > 0);
            body.WriteTo(packet);
            return packet.ToArray();
        }

        private static byte[] ReadPacket(Stream stream, out int type)
        {
            type = ReadByte(stream);
            int length = 0, shift = 0, digit;
            do
            {
                digit = ReadByte(stream);
                length |= (digit & 0x7F) << shift;
                shift += 7;
            } while ((digit & 0x80) != 0);
            var body = new byte[length];
            for (int n = 0; n < length;)
            {
                var read = stream.Read(body, n, length - n);
                if (read <= 0) throw new EndOfStreamException();
                n += read;
            }
            return body;
        }

        private static int ReadByte(Stream stream)
        {
            var b = stream.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return b;
        }
    }
}
