/*
 * Tests the MQTT client against a broker fixture: publishing, logging in, and reconnecting after
 * the broker goes away. UseBroker writes a two-entry broker list to a new file and reloads it; the
 * test expects one entry to remain, and the client's static server address and port to follow it.
 * Broker.Sub returns a process that the tests wait on or kill, and Broker.Lines gives the messages
 * it received. The broker collection runs these tests one at a time with the device store tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Mqtt;
using Xunit;

namespace Tests
{
    [Collection("broker")]
    public class MqttTests
    {
        private readonly Broker broker;

        public MqttTests(Broker broker)
        {
            this.broker = broker;
        }

        public static void UseBroker(int port)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "mqtt.json");
            MqttStore.Load(file);
            Assert.Empty(MqttStore.Mqlist);
            // Of the two entries added, only the one on the broker's port with TimeOut 30 is left
            // after the reload.
            MqttStore.Add(new MqttOpt { Ip = "127.0.0.2", Port = 1 });
            MqttStore.Add(new MqttOpt { Ip = "127.0.0.1", Port = port, TimeOut = 30, User = "u", Passwd = "p" });
            MqttStore.Save();
            MqttStore.Load(file);
            // The client's static ServerIp and ServerPort are taken from the remaining entry when
            // the list loads.
            Assert.Equal(30, Assert.Single(MqttStore.Mqlist).TimeOut);
            Assert.Equal("127.0.0.1", MqttClit.ServerIp);
            Assert.Equal(port, MqttClit.ServerPort);
        }

        [Fact]
        public void ClientPublishesToTheConfiguredBroker()
        {
            UseBroker(broker.Port);
            var sub = broker.Sub("pub/#", 2);
            var client = new MqttClit();
            // ClientStart returns connected.
            client.ClientStart();
            // A publish to an empty topic is tried first; the two later messages must still
            // arrive.
            client.SendTopic("", "nothing");
            client.SendTopic("pub/a", "one");
            client.ClientPublishMqttTopic("pub/b", "two");
            // SendTopic and ClientPublishMqttTopic both publish, and the subscriber sees them in
            // order.
            Assert.Equal("pub/a one\npub/b two", Broker.Lines(sub));
            client.ClientStop().Wait();
        }

        [Fact]
        public void ClientLogsInWhereTheBrokerAsksForIt()
        {
            using (var secured = Broker.WithLogin("u", "p"))
            {
                UseBroker(secured.Port);
                var sub = secured.Sub("login", 1);
                var client = new MqttClit();
                client.ClientStart();
                client.SendTopic("login", "in");
                Assert.Equal("login in", Broker.Lines(sub));
                client.ClientStop().Wait();
            }
        }

        [Fact]
        public void ClientReconnectsWhenTheBrokerDropsIt()
        {
            UseBroker(broker.Port);
            var client = new MqttClit();
            client.ClientStart();
            Thread.Sleep(1000);
            // Threads are counted while connected; after the broker stops, one second may add at
            // most 50 more.
            var threads = Process.GetCurrentProcess().Threads.Count;
            broker.Stop();
            Thread.Sleep(1000);
            // Each client waits between its attempts while the broker is away.
            Assert.InRange(Process.GetCurrentProcess().Threads.Count, 0, threads + 50);
            broker.Start();
            var sub = broker.Sub("again", 1);
            // The publish is retried until the subscriber exits with it, for up to 15 s, because
            // the client reconnects on its own schedule.
            Host.WaitFor(() =>
            {
                client.SendTopic("again", "back");
                return sub.WaitForExit(500);
            }, 15000);
            Assert.Equal("again back", Broker.Lines(sub));
            // The inner MQTTnet client is read from the private mqttClient field to check its
            // connection after ClientStop.
            var inner = (MQTTnet.Client.MqttClient)typeof(MqttClit).GetField("mqttClient", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(client);
            client.ClientStop().Wait();
            // A stopped client stays disconnected, and what is asked of it is only logged.
            Thread.Sleep(500);
            Assert.False(inner.IsConnected);
            client.ClientSubscribeTopic("again");
            sub = broker.Sub("again", 1);
            client.SendTopic("again", "after stop");
            // After stopping, neither the subscribe nor the publish reaches the broker: the
            // subscriber gets nothing within 1.5 s and is killed.
            Assert.False(sub.WaitForExit(1500));
            sub.Kill();
        }
    }
}
