/*
 * Runs one MQTTnet client from static broker settings. Those settings are filled by MqttStore.Load
 * and shared by every instance. ClientStart builds the options (MQTT 3.1.0 over TCP, a will
 * message, optional login), creates the client, attaches the connect, disconnect and message
 * handlers, and connects synchronously. After that, a lost connection is retried from the
 * disconnect handler until ClientStop removes it. Incoming messages on topics containing "Put" are
 * routed by reflection to a device object. The publish and subscribe methods use the client field,
 * so ClientStart must have run first.
 */
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Receiving;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mqtt
{
    public class MqttClit
    {
        /// <summary>
        /// Static, so the values are shared by every instance; ClientStart reads them when it
        /// builds the options, and changes made later only apply to the next ClientStart.
        /// </summary>
        [Description("地址")]
        public static string ServerIp;
        [Description("端口")]
        public static int ServerPort;
        [Description("超时时间")]
        public static int ServerTimeOut;
        [Description("用户名")]
        public static string ServerUser;
        [Description("密码")]
        public static string ServerPasswd;

        /// <summary>
        /// Kept after ClientStart so the success log line can report the client id from the
        /// options.
        /// </summary>
        MqttClientOptions options;
        /// <summary>
        /// Null until ClientStart runs and null again after a successful ClientStop.
        /// </summary>
        MqttClient mqttClient = null;
        public static string mqserver = string.Empty;
        public static int port = 0;


        public MqttClit()
        {
        }
        
        /// <summary>
        /// Every failure, including a refused connection, is logged and swallowed, so the caller
        /// cannot tell from the call itself whether the client connected.
        /// </summary>
        public void ClientStart()
        {
            
            try
            {
                MqttFactory factory = new MqttFactory();
                options = new MqttClientOptions()
                {
                    ProtocolVersion = MqttProtocolVersion.V310,//修改MQTT使用版本
                    ChannelOptions = new MqttClientTcpOptions
                    {
                        Server = ServerIp,
                        Port = ServerPort   //此处更改连接的端口
                    },
                    WillDelayInterval = 10,//遗嘱延时
                    WillMessage = new MqttApplicationMessage //遗嘱
                    {
                        Topic = "ByB",
                        Payload = Encoding.UTF8.GetBytes("~~~~Byb~~~~"),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce
                    }
                };
                // A broker that asks for a login gets the configured user and password.
                if (!string.IsNullOrEmpty(ServerUser))
                {
                    options.Credentials = new MqttClientCredentials { Username = ServerUser, Password = Encoding.UTF8.GetBytes(ServerPasswd ?? "") };
                }
                if (options.ChannelOptions == null)
                {
                    throw new InvalidOperationException();
                }
                // With a clean session the broker keeps no session state between connections, so
                // earlier subscriptions are not kept by it across a reconnect.
                options.CleanSession = true;
                options.KeepAlivePeriod = TimeSpan.FromSeconds(200);
                mqttClient = factory.CreateMqttClient() as MqttClient;

                // The handlers are attached before ConnectAsync so they are already in place for
                // the first connection attempt.
                mqttClient.ConnectedHandler = new MqttClientConnectedHandlerDelegate(OnMqttClientConnected);
                mqttClient.DisconnectedHandler = new MqttClientDisconnectedHandlerDelegate(OnMqttClientDisConnected);
                mqttClient.ApplicationMessageReceivedHandler = new MqttApplicationMessageReceivedHandlerDelegate(_client_ApplicationMessageReceived);

                // The connect is awaited, so success is logged only when it succeeded. A failed
                // connect is logged here, and the disconnected handler goes on trying.
                mqttClient.ConnectAsync(options).GetAwaiter().GetResult();
                LogHelper.Log.Write("客户端[" + options.ClientId + "]连接成功");
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write("客户端连接出错..." + ex.Message);
            }
        }

        /// <summary>
        /// If DisconnectAsync throws, the exception is swallowed and the field is not cleared, but
        /// the disconnect handler has already been removed.
        /// </summary>
        public async Task ClientStop()//断开客户端
        {
            try
            {
                if (mqttClient != null)
                {
                    // A client that is asked to stop is not connected again.
                    mqttClient.DisconnectedHandler = null;
                    await mqttClient.DisconnectAsync();
                    mqttClient = null;
                }
            }
            catch (Exception)
            {
                
            }

        }

        /// <summary>
        /// 服务端连接成功，调用连接成功方法
        /// </summary>
        /// <param name="e"></param>
        public void OnMqttClientConnected(MqttClientConnectedEventArgs e)
        {

        }
        /// <summary>
        /// 服务端断开，调用断开方法
        /// </summary>
        /// <param name="e"></param>
        public void OnMqttClientDisConnected(MqttClientDisconnectedEventArgs e)
        {
                // One attempt every five seconds: a failed attempt raises this handler again.
                Thread.Sleep(5000);
                try
                {
                    // ReconnectAsync reuses the options of the last connect, so the address, login
                    // and will message stay as ClientStart set them; the wait and the reconnect
                    // both block the thread that raised the event.
                    mqttClient.ReconnectAsync().GetAwaiter().GetResult();
                    LogHelper.Log.Write("客户端重新连接");
                }
                catch (Exception ex)
                {
                    LogHelper.Log.Write("客户端重新连接出错：" + ex.Message);
                }
        }

        /// <summary>
        /// 客户服务器发布主题
        /// </summary>
        public async void ClientPublishMqttTopic(string topic, string payload)
        {
            try
            {
                // QoS and Retain are left at their defaults, so this sends at most once and is not
                // retained, the same as SendTopic.
                var message = new MqttApplicationMessage()
                {
                    Topic = topic,
                    Payload = Encoding.UTF8.GetBytes(payload)
                };
                await mqttClient.PublishAsync(message);
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write("发布主题" + topic + "出错：" + ex.Message);
            }
        }
        /// <summary>
        /// 客户端服务端订阅主题，根据topic不同取消不同的订阅主题，
        /// </summary>
        /// <param name="topic"></param>
        public async void ClientSubscribeTopic(string topic)
        {
            try
            {
                await mqttClient.SubscribeAsync(topic);
            }
            catch (Exception ex)
            {
                // Nothing can catch what an async void method throws: it would end the program.
                LogHelper.Log.Write("订阅主题" + topic + "出错：" + ex.Message);
            }
        }

        /// <summary>
        /// 客户端取消订阅主题
        /// </summary>
        /// <param name="topic"></param>
        public async void ClientUnSubscribeTopic(string topic)
        {
           // Unlike the subscribe method, there is no catch around this call.
           await mqttClient.UnsubscribeAsync(topic);
        }


        /// <summary>
        /// The topic test is a case-sensitive substring match: "dev/Put/1" and "PutAll" pass,
        /// "dev/put" does not. The payload must be a JSON object whose "camera" value names a
        /// device. The device's type then picks its "TopPutMsg" method, which receives the whole
        /// raw payload string. Bad JSON, a missing key or a failed lookup is logged, and the
        /// message is dropped.
        /// </summary>
        private void _client_ApplicationMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            try
            {
                if (e.ApplicationMessage.Topic.Contains("Put"))
                {
                    string msg = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
                    // The cast needs a JSON object: an array payload deserializes to a JArray, so
                    // the cast throws and the catch below logs it.
                    JObject jObject = (JObject)JsonConvert.DeserializeObject(msg);
                    string deviceId = jObject["camera"].ToString();
                    var device = Hardware.DeviceInstance.GetInstance(deviceId);

                    MethodInfo method = Hardware.DeviceAbility.Abilities[device.Type].Methods["TopPutMsg"];
                    // Exceptions thrown inside the device method come back wrapped in
                    // TargetInvocationException, and only the wrapper's message is logged.
                    method.Invoke(device, new Object[] { msg });

                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write("客户端断开连接" + ex.Message);
            }
        }

        /// <summary>
        /// 发布主题
        /// </summary>
        /// <param name="TopName"></param>
        /// <param name="Content"></param>
        public void SendTopic(string TopName, string Content)
        {
            try
            {
                // An empty topic is skipped without a log line; a null topic is not stopped by
                // this check.
                if (TopName != "")
                {
                    var msg = new MqttApplicationMessage
                    {
                        Topic = TopName,
                        Payload = Encoding.UTF8.GetBytes(Content),
                        QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce,//设置发送给代理的质量服务级别。
                        Retain = false //是否作为服务器上的保留消息存储
                    };
                    // Blocks until the client has handed the message on; at QoS "at most once"
                    // there is no broker acknowledgement to wait for.
                    mqttClient.PublishAsync(msg).GetAwaiter().GetResult();
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log.Write(ex.Message);
            }
        }
    }
}
