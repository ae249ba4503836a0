/*
 * Drives the service manager's main window and its dialogs in this process against a shared broker
 * fixture. Each test starts from freshly written broker, device and settings files and an empty
 * device registry. It then reaches private controls, fields and handlers by reflection. It pumps
 * the message loop while waiting for work from other threads to reach the UI. One test follows
 * device messages, list reloads, search and stop; the others check that the dialogs update the
 * registry and write their files back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Hardware;
using Mqtt;
using Newtonsoft.Json.Linq;
using ServiceManager;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FormMain and its dialogs in this process; they keep their files in Application.StartupPath, which is the
    /// test host's folder here, so each test lays them there and takes them away again.
    /// </summary>
    [Collection("broker")]
    public class ServiceManagerTests : IDisposable
    {
        private static readonly string Folder = Application.StartupPath;
        private static readonly string[] Files = { Path.Combine(Folder, "mqtt.json"), Path.Combine(Folder, "device.json"), Path.Combine(Folder, "Config", "SetInfor.json") };
        /// <summary>
        /// These three loopback ports are picked for each test instance: the scanner's own port,
        /// the port the service binds for it, and the weighbridge's bind port.
        /// </summary>
        private readonly int scanPort = Host.FreePort(), scanBind = Host.FreePort(), bridgeBind = Host.FreePort();

        public ServiceManagerTests(Broker broker)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Config"));
            // The broker file holds one entry, pointing at the fixture's port with empty
            // credentials.
            File.WriteAllText(Files[0], "[{\"Ip\":\"127.0.0.1\",\"Port\":" + broker.Port + ",\"TimeOut\":30,\"User\":\"\",\"Passwd\":\"\"}]");
            // The device file lists two devices, F-scan then F-wb; the list view and the edit test
            // expect exactly this order and count.
            File.WriteAllText(Files[1], "[{\"Id\":\"F-scan\",\"Type\":\"EWM\",\"Ip\":\"127.0.0.1\",\"Port\":" + scanPort + ",\"BindPort\":" + scanBind + ",\"ReciveTop\":\"F-scanPut\"}," +
                                        "{\"Id\":\"F-wb\",\"Type\":\"Common\",\"Ip\":\"127.0.0.1\",\"Port\":1,\"BindPort\":" + bridgeBind + ",\"ReciveTop\":\"F-wbPut\"}]");
            File.WriteAllText(Files[2], "{\"SleepTime\":\"60\",\"LogKeepDays\":\"30\",\"ImageKeepDays\":\"30\",\"IsHadSetingSelfStart\":\"False\"}");
            // The registry is shared static state, so it is emptied to keep devices from an
            // earlier test from carrying over.
            DeviceInstance.Instance.Clear();
        }

        public void Dispose()
        {
            foreach (var file in Files) File.Delete(file);
            // Config is deleted only when empty, so other entries left in it survive.
            if (!Directory.EnumerateFileSystemEntries(Path.Combine(Folder, "Config")).Any()) Directory.Delete(Path.Combine(Folder, "Config"));
        }

        private static T Get<T>(object form, string field) => (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// The search click handler takes two arguments, passed as nulls; every other method is
        /// called with none.
        /// </summary>
        private static void Call(object form, string method) => form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[method == "btn_Search_Click" ? 2 : 0]);

        /// <summary>
        /// Application.DoEvents runs before each check, so work posted to this thread is handled
        /// while waiting.
        /// </summary>
        private static void Pumped(Func<bool> condition) => Host.WaitFor(() => { Application.DoEvents(); return condition(); });

        private static void Ok(Form dialog, params (string name, string text)[] fields)
        {
            dialog.Show();
            // Find searches nested controls and the first match is used, so the dialog must have a
            // control of each name.
            foreach (var (name, text) in fields) dialog.Controls.Find(name, true)[0].Text = text;
            ((Button)dialog.Controls.Find("btn_OK", true)[0]).PerformClick();
        }

        [Fact]
        public void StartsWithTheDeviceListAndShowsDeviceMessages()
        {
            var form = new FormMain();
            form.Show();
            var list = Get<ListView>(form, "lv_devices");
            Assert.Same(form.MainMenuStrip, form.Controls.OfType<MenuStrip>().Single());
            Assert.Equal(new[] { "F-scan", "F-wb" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal("2", Get<ToolStripStatusLabel>(form, "tssl_DeviceNum").Text);
            Assert.Contains(Get<ListView>(form, "lv_message_service").Items.Cast<ListViewItem>(), i => i.SubItems[1].Text == "加载设备列表文件完毕");
            // This waits until every row's ninth column shows the connected text and the row is
            // white.
            Pumped(() => list.Items.Cast<ListViewItem>().All(i => i.SubItems[8].Text == "已连接" && i.BackColor == System.Drawing.Color.White));

            // Scan sends text from scanPort to the service's bind port, as the configured scanner
            // would.
            void Scan(string text)
            {
                using (var scanner = new UdpClient(new IPEndPoint(IPAddress.Loopback, scanPort)))
                {
                    var code = Encoding.ASCII.GetBytes(text);
                    scanner.Send(code, code.Length, new IPEndPoint(IPAddress.Loopback, scanBind));
                }
            }
            Scan("QR-9");
            var tiles = Get<TabPage>(form, "tabPage4");
            // The device's event is handed to the UI thread (this test's): nothing is written until it runs.
            Thread.Sleep(1000);
            Assert.DoesNotContain(Get<ListBox>(form, "ls_message_device").Items.Cast<string>(), s => s.EndsWith("QR-9"));
            // The log line names the device id and ends with the data prefix and the code.
            Pumped(() => Get<ListBox>(form, "ls_message_device").Items.Cast<string>().Any(s => s.Contains("F-scan") && s.EndsWith("数据:二维码：QR-9")));
            // The tile label named after the device id shows the same message.
            Pumped(() => tiles.Controls.Find("lb_ConConF-scan", true).Single().Text == "二维码：QR-9");

            // A new list takes the old rows' handlers off: one line a message.
            Call(form, "LoadDevices");
            Scan("QR-8");
            Pumped(() => tiles.Controls.Find("lb_ConConF-scan", true).Single().Text == "二维码：QR-8");
            // Single fails if reloading leaves the message logged more than once.
            Assert.Single(Get<ListBox>(form, "ls_message_device").Items.Cast<string>(), s => s.EndsWith("QR-8"));

            Get<TextBox>(form, "tb_Search").Text = "wb";
            Call(form, "btn_Search_Click");
            // After searching "wb", the last panel on the tiles page holds only the weighbridge's
            // group box.
            Assert.Equal(new[] { "gb_F-wb" }, tiles.Controls.OfType<Panel>().Last().Controls.Cast<Control>().Select(c => c.Name));

            Call(form, "StopServer");
            // The devices stop on pool threads; their rows change on the UI thread (this test's) alone.
            Thread.Sleep(1000);
            // Right after the stop, the rows still show connected, because their updates wait for
            // the message loop.
            Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.Equal("已连接", i.SubItems[8].Text));
            Pumped(() => list.Items.Cast<ListViewItem>().All(i => i.SubItems[8].Text == "已断开" && i.BackColor == System.Drawing.Color.Red));
            form.Hide();
        }

        [Fact]
        public void DeviceDialogAddsAndEditsDevices()
        {
            var form = new FormMain();
            // Passing null opens the dialog for a new device: the registry gets F-new as NetRelay
            // and the device file is rewritten with it.
            Ok(new FormDevice(null), ("tb_Id", "F-new"), ("cb_Type", "NetRelay"), ("tb_Ip", "127.0.0.1"), ("tb_Port", "502"), ("tb_BindPort", "0"), ("tb_ReciveTop", "F-newPut"));
            Assert.Equal("NetRelay", DeviceInstance.GetInstance("F-new").Type);
            Assert.Contains("\"F-new\"", File.ReadAllText(Files[1]));

            // Editing changes the id and the port: the old id leaves the registry, and the store
            // keeps the edited device in the last position.
            Ok(new FormDevice(DeviceStore.Devices.Single(d => d.Id == "F-new")), ("tb_Id", "F-edit"), ("tb_Port", "503"));
            Assert.Null(DeviceInstance.GetInstance("F-new"));
            Assert.Equal(503, DeviceInstance.GetInstance("F-edit").Port);
            Assert.Equal(new[] { "F-scan", "F-wb", "F-edit" }, DeviceStore.Devices.Select(d => d.Id));
            // Reloading shows the edited device as the third row.
            Call(form, "LoadDevices");
            Assert.Equal("F-edit", Get<ListView>(form, "lv_devices").Items[2].Text);
            Call(form, "StopServer");
        }

        [Fact]
        public void OptionsAndSettingsAreSaved()
        {
            // Loading the broker file gives the option dialog the entry to edit.
            MqttStore.Load(Files[0]);
            Ok(new FormShowOption(), ("tb_User", "admin"), ("tb_TimeOut", "45"));
            var mqtt = JArray.Parse(File.ReadAllText(Files[0])).Single();
            Assert.Equal("admin", (string)mqtt["User"]);
            // The timeout is typed as text but saved as a number.
            Assert.Equal(45, (int)mqtt["TimeOut"]);

            Ok(new Formset(), ("tb_LogKeepDays", "7"));
            var settings = JObject.Parse(File.ReadAllText(Files[2]));
            Assert.Equal("7", (string)settings["LogKeepDays"]);
            // The untouched field keeps the value 30 written by the constructor.
            Assert.Equal("30", (string)settings["ImageKeepDays"]);
        }
    }
}
