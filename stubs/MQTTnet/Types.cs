// Stand-in for the MQTTnet 3.x client library (not served for net48 here): the options, message, handler
// and enum types that Mqtt.MqttClit uses, nothing more. The client itself is in MqttClient.cs.
using System;

namespace MQTTnet
{
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }

        public byte[] Payload { get; set; }

        public Protocol.MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }

        public bool Retain { get; set; }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessage ApplicationMessage { get; set; }
    }
}

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }
}

namespace MQTTnet.Formatter
{
    public enum MqttProtocolVersion
    {
        /// <summary>
        /// Lacks the Unknown and V500 members of MQTTnet 3.x's MqttProtocolVersion.
        /// </summary>
        V310 = 3,
        V311 = 4
    }
}

namespace MQTTnet.Client.Options
{
    public class MqttClientTcpOptions
    {
        public string Server { get; set; }

        public int? Port { get; set; }
    }

    public class MqttClientOptions
    {
        /// <summary>
        /// The default client id is the first 23 hex digits of a GUID, where MQTTnet 3.x uses all
        /// 32.
        /// </summary>
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 23);

        public Formatter.MqttProtocolVersion ProtocolVersion { get; set; } = Formatter.MqttProtocolVersion.V311;

        public MqttClientTcpOptions ChannelOptions { get; set; }

        public bool CleanSession { get; set; } = true;

        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);

        public MqttApplicationMessage WillMessage { get; set; }

        /// <summary>MQTT 5 only; kept but not sent over 3.1/3.1.1.</summary>
        public uint? WillDelayInterval { get; set; }

        public MqttClientCredentials Credentials { get; set; }
    }

    public class MqttClientCredentials
    {
        public string Username { get; set; }

        public byte[] Password { get; set; }
    }
}

namespace MQTTnet.Client.Connecting
{
    public class MqttClientConnectedEventArgs : EventArgs
    {
    }

    public class MqttClientConnectedHandlerDelegate
    {
        public MqttClientConnectedHandlerDelegate(Action<MqttClientConnectedEventArgs> handler)
        {
            Handle = handler;
        }

        public Action<MqttClientConnectedEventArgs> Handle { get; }
    }
}

namespace MQTTnet.Client.Disconnecting
{
    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public bool ClientWasConnected { get; set; }

        public Exception Exception { get; set; }
    }

    public class MqttClientDisconnectedHandlerDelegate
    {
        public MqttClientDisconnectedHandlerDelegate(Action<MqttClientDisconnectedEventArgs> handler)
        {
            Handle = handler;
        }

        public Action<MqttClientDisconnectedEventArgs> Handle { get; }
    }
}

namespace MQTTnet.Client.Receiving
{
    public class MqttApplicationMessageReceivedHandlerDelegate
    {
        public MqttApplicationMessageReceivedHandlerDelegate(Action<MqttApplicationMessageReceivedEventArgs> handler)
        {
            Handle = handler;
        }

        public Action<MqttApplicationMessageReceivedEventArgs> Handle { get; }
    }
}
