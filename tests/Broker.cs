/*
 * Runs a real mosquitto broker as a child process on a free loopback port and waits until that
 * port accepts TCP connections before any test uses it. Tests in the "broker" collection share one
 * instance through BrokerCollection. Sub and Pub wrap the mosquitto_sub and mosquitto_pub tools so
 * a test can watch what the program publishes and inject replies. Stop and Start restart the same
 * broker on the same port and with the same arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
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
        private readonly string arguments;
        /// <summary>
        /// Empty for the open broker; the login variant fills it with " -u user -P password", which
        /// Sub appends to mosquitto_sub's arguments.
        /// </summary>
        private readonly string login = "";

        public Broker()
        {
            Port = Host.FreePort();
            arguments = "-p " + Port;
            Start();
        }

        /// <summary>A broker that lets in only <paramref name="user"/> with <paramref name="password"/>.</summary>
        public static Broker WithLogin(string user, string password) => new Broker(user, password);

        private Broker(string user, string password)
        {
            Port = Host.FreePort();
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var passwords = Path.Combine(folder, "passwd");
            Process.Start(new ProcessStartInfo("mosquitto_passwd", $"-b -c {passwords} {user} {password}") { UseShellExecute = false }).WaitForExit();
            File.WriteAllText(Path.Combine(folder, "mosquitto.conf"), $"user root\nlistener {Port} 127.0.0.1\nallow_anonymous false\npassword_file {passwords}\n");
            arguments = "-c " + Path.Combine(folder, "mosquitto.conf");
            login = $" -u {user} -P {password}";
            Start();
        }

        public int Port { get; }

        public void Start()
        {
            process = Process.Start(new ProcessStartInfo("mosquitto", arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Start returns only once a TCP connect to the port succeeds, so a test's first client
            // does not race the broker's startup.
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
            // The port and arguments are kept, so calling Start after Stop brings the broker back
            // where clients expect it.
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>Subscribes to a topic and returns the first <paramref name="count"/> messages as "topic payload" lines.</summary>
        public Process Sub(string topic, int count)
        {
            // -C makes mosquitto_sub exit after count messages, -v prints "topic payload", and -W
            // 20 ends it after 20 seconds, so Lines cannot block for longer than that.
            var sub = Process.Start(new ProcessStartInfo("mosquitto_sub", $"-p {Port}{login} -t {topic} -C {count} -v -W 20") { UseShellExecute = false, RedirectStandardOutput = true });
            // Gives mosquitto_sub time to connect and subscribe; a message published before then
            // would be missed unless it was retained.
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
            // ReadToEnd returns only when the subscriber exits (count reached or -W timeout);
            // carriage returns and the trailing newline are stripped so callers can split on '\n'.
            var text = sub.StandardOutput.ReadToEnd();
            sub.WaitForExit();
            return text.Replace("\r", "").Trim();
        }

        public void Dispose()
        {
            Stop();
        }
    }

    /// <summary>
    /// xunit builds one Broker for every class marked [Collection("broker")] and disposes it after
    /// all of them, which kills mosquitto.
    /// </summary>
    [CollectionDefinition("broker")]
    public class BrokerCollection : ICollectionFixture<Broker>
    {
    }
}
