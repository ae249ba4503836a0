using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The tests share the process-wide device, store and broker settings that the program itself keeps in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Debian's mosquitto on a free loopback port, with mosquitto_sub / mosquitto_pub beside it.</summary>
    public sealed class Broker : IDisposable
    {
        private Process process;

        public Broker()
        {
            Port = Host.FreePort();
            Start();
        }

        public int Port { get; }

        public void Start()
        {
            process = Process.Start(new ProcessStartInfo("mosquitto", "-p " + Port) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            Host.WaitFor(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>Subscribes to a topic and returns the first <paramref name="count"/> messages as "topic payload" lines.</summary>
        public Process Sub(string topic, int count)
        {
            var sub = Process.Start(new ProcessStartInfo("mosquitto_sub", $"-p {Port} -t {topic} -C {count} -v -W 20") { UseShellExecute = false, RedirectStandardOutput = true });
            Thread.Sleep(700);
            return sub;
        }

        public void Pub(string topic, string message)
        {
            var pub = Process.Start(new ProcessStartInfo("mosquitto_pub", $"-p {Port} -t {topic} -m '{message}'") { UseShellExecute = false });
            pub.WaitForExit();
        }

        public static string Lines(Process sub)
        {
            var text = sub.StandardOutput.ReadToEnd();
            sub.WaitForExit();
            return text.Replace("\r", "").Trim();
        }

        public void Dispose()
        {
            Stop();
        }
    }

    [CollectionDefinition("broker")]
    public class BrokerCollection : ICollectionFixture<Broker>
    {
    }
}
