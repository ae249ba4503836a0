/*
 * Runs a hardware service host's main window. The constructor loads MQTT and device settings from
 * JSON files beside the executable, starts the MQTT client and creates one device instance per
 * stored device. Load then fills the device list, starts every device, subscribes each receive
 * topic and builds a tile per device in the graphics tab. Device events are hooked per list row
 * and written to two message lists. Each device message is also raised through OnDataReceived,
 * whose handler ProcessReceivedData copies the text into the matching tile. Closing asks for
 * confirmation and runs StopServer first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Mqtt;
using Newtonsoft.Json.Linq;
using DataGridView = System.Windows.Forms.DataGridView;
using DataGridViewColumn = System.Windows.Forms.DataGridViewColumn;
using FormWindowState = System.Windows.Forms.FormWindowState;
using Hardware;
using Label = System.Windows.Forms.Label;
using LogHelper;

namespace ServiceManager
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Raised by WriteDeviceMessage with an "Id:message" string for every device message. Load
        /// subscribes ProcessReceivedData as its handler.
        /// </summary>
        public event DataReceived OnDataReceived;//接收到视频机发送数据事件
        /// <summary>
        /// Created and started in the constructor. StartServer, StopServer and StartSelectDevice
        /// subscribe and unsubscribe each device's receive topic on it. If the constructor's try
        /// throws before the assignment, it stays null and those calls throw into their own catch
        /// blocks.
        /// </summary>
        private MqttClit client;//mmqt服务
        private bool _isAutoScroll = true;
        string listWeigh = string.Empty;
        /// <summary>
        /// Grows by one for each device on every StartServer call. It is copied to the status bar
        /// only once, in Load, so later service starts change the count but not the label.
        /// </summary>
        int deviceCount = 0;
        #region 数据
        /// <summary>
        /// Created in Load with a one-day interval. Its Tick runs the log-deletion batch file.
        /// </summary>
        private System.Windows.Forms.Timer timer_deleteLogFile;
        /// <summary>
        /// Holds the startup folder, used as the working directory of the log-deletion batch. It is
        /// assigned last in the constructor's try, so it stays "" if anything before it throws.
        /// </summary>
        string batFilePath = "";
        /// <summary>
        /// Takes the listed rows' handlers off their devices, so that a new list does not add more.
        /// </summary>
        private readonly List<Action> detachDevices = new List<Action>();
        #endregion

        /// <summary>
        /// The steps run in order inside one try: the settings files, MQTT client start, a
        /// one-second pause, the capability set, and then one DeviceInstance per stored device. Any
        /// exception skips the remaining steps and only shows a message box, so the form still
        /// opens with whatever had loaded.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            // Turns off the WinForms cross-thread check for all controls in the process, so
            // touching a control from a non-UI thread does not raise InvalidOperationException.
            // The message writers still marshal to the UI thread through BeginInvoke.
            CheckForIllegalCrossThreadCalls = false;
            try
            {
                // Both paths are StartupPath plus a backslash and a file name, so the JSON files
                // are read from the executable's folder, whatever the current directory is.
                MqttStore.Load(Application.StartupPath + "\\mqtt.json");
                DeviceStore.Load(Application.StartupPath + "\\device.json");
                client = new MqttClit();
                client.ClientStart();
                // Blocks the calling (UI) thread for one second after the client starts and before
                // the capability set and device instances are loaded.
                Thread.Sleep(1000);
                //设备初始化
                DeviceAbility.Load();
                // Written before the form has a window. WriteServiceMessage skips EnsureVisible in
                // that case, so these lines are only queued into the list.
                WriteServiceMessage("加载设备能力集文件完毕", MessageLevel.Success);
                WriteServiceMessage("加载设备列表文件完毕", MessageLevel.Success);
                //创建设备操作实例
                foreach (var item in DeviceStore.Devices)
                {
                    var device = DeviceInstance.CreateInstance(item);
                    // When AddInstance returns false, the exception leaves the loop, so the
                    // remaining stored devices get no instance and appear neither in the list nor
                    // among the tiles.
                    if (!DeviceInstance.AddInstance(device))
                        throw new Exception("添加设备实例失败");
                }
                batFilePath = Application.StartupPath;
            }
            catch (Exception ex)
            {
                // Only the reason is shown. Construction finishes and Load still runs against
                // whatever was set up.
                MessageBox.Show("程序无法启动，原因：" + ex.Message);
            }
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Order matters: the columns must exist before rows are added, and the rows with their
            // event hooks exist before StartServer fires device events. The count is then read
            // after this one StartServer call, and the data handler is attached before the tiles
            // it writes to are built.
            ControlInit();   //软件界面控件初始化
            LoadDevices();    //加载设备列表
            StartServer();
            tssl_DeviceNum.Text = deviceCount.ToString();
            OnDataReceived += new DataReceived(ProcessReceivedData);
            //显示图形
            ShowInfo();
            //日志清除定时器触发间隔
            timer_deleteLogFile = new System.Windows.Forms.Timer();
            // 1000 * 60 * 60 * 24 = 86,400,000 ms, one day, which fits in Interval's int range.
            // The first run comes one day after Load, not at startup.
            timer_deleteLogFile.Interval = 1000 * 60 * 60 * 24;
            timer_deleteLogFile.Tick += new EventHandler(tick_deleteLogFile);
            //启动定时
            timer_deleteLogFile.Start();

        }
        #region 日志清除定时器
        /// <summary>
        /// 日志清除定时器
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void tick_deleteLogFile(Object o, EventArgs e)
        {
            // Runs DeleteFile.bat from batFilePath with the argument "10", with no window.
            // WaitForExit blocks the UI thread until the script ends. Any failure, such as a
            // missing batch file, is swallowed.
            Process process = null;
            try
            {

                process = new Process();
                process.StartInfo.WorkingDirectory = batFilePath;
                process.StartInfo.FileName = "DeleteFile.bat";
                process.StartInfo.Arguments = "10";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();

            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region 显示图形
        /// <summary>
        /// Builds a new scrollable panel in tabPage4 with one GroupBox tile per device instance.
        /// Each tile holds three caption/value label pairs. The info value label is named
        /// "lb_ConCon" plus the Id, which is the name ProcessReceivedData searches for.
        /// btn_Search_Click rebuilds the same layout with a filter.
        /// </summary>
        private void ShowInfo()
        {
            var k = 0;
            var panel = new Panel();
            panel.Name = "pl_image";
            panel.AutoScroll = true;
            panel.Width = tabPage4.Width;
            panel.Height = tabPage4.Height;
            panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel.Location = new Point(0, 20);
            foreach (var item in DeviceInstance.GetInstances())
            {
                GroupBox tile = new GroupBox();
                tile.ForeColor = Color.White;
                // The tile caption is the device Type. The Id appears in lb_title instead.
                tile.Text = item.Type;
                tile.Name = "gb_" + item.Id;
                tile.Width = 300;
                tile.Height = 170;

                Label lb = new Label();
                lb.Name = "lb_name" + k.ToString();
                lb.Text = "设备名称";
                lb.Size = new Size(100, 30);
                lb.Location = new Point(10, 20);
                Label lb_title = new Label();
                lb_title.Text = item.Id;
                lb_title.Name = item.Id;
                lb_title.Size = new Size(100, 30);
                lb_title.Location = new Point(110, 20);

                Label lb2 = new Label();
                lb2.Name = "lb_Ip" + item.Ip;
                lb2.Text = "Ip地址";
                lb2.Size = new Size(100, 30);
                lb2.Location = new Point(10, 50);
                Label lb_IpCont = new Label();
                lb_IpCont.Name = "lb_IpCont" + item.Ip;
                lb_IpCont.Text = item.Ip + ":" + item.Port;
                lb_IpCont.Size = new Size(140, 30);
                lb_IpCont.Location = new Point(110, 50);

                Label lb3 = new Label();
                lb3.Name = "lb_con" + item.Id;
                lb3.Text = "设备信息";
                lb3.Size = new Size(100, 30);
                lb3.Location = new Point(10, 80);
                Label lb_cont = new Label();
                // This name is the only link between device messages and the tile. Changing it
                // breaks ProcessReceivedData's lookup.
                lb_cont.Name = "lb_ConCon" + item.Id;
                lb_cont.Text = "";
                lb_cont.Size = new Size(180, 50);
                lb_cont.Location = new Point(110, 80);

                tile.Controls.Add(lb);
                tile.Controls.Add(lb_title);
                tile.Controls.Add(lb2);
                tile.Controls.Add(lb_IpCont);
                tile.Controls.Add(lb3);
                tile.Controls.Add(lb_cont);
                // Tiles go six to a row, 300 by 170 px, from (20, 20). For k = 7: x = 300 * (7 %
                // 6) + 20 = 320 and y = 20 + 170 * (7 / 6) = 190. The k == 0 branch gives (20,
                // 20), which the general formula also yields.
                if (k == 0)
                {
                    tile.Location = new Point(20, 20);
                }
                else
                {
                    tile.Location = new Point(tile.Width * (k % 6) + 20, 20 + tile.Height * (k / 6));
                }
                k++;
                panel.Controls.Add(tile);
            }
            // Added alongside the search label, box and button that the designer places on the
            // same tab page.
            tabPage4.Controls.Add(panel);
        }
        #endregion
        #region 检查是否已有程序运行
        /// <summary>
        /// 是否启动另一实例
        /// </summary>
        private static void RunningInstance()
        {
            // Kills every process with this process's name except the current one, matching by
            // process Id. Any access failure from Kill propagates to the caller.
            Process currentRunning = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentRunning.ProcessName);
            foreach (Process process in processes)
            {
                if (process.Id != currentRunning.Id)
                {
                    process.Kill();
                }
            }
        }
        #endregion
        #region 程序退出询问关闭
        /// <summary>
        /// 窗口关闭时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Shown for every close request. Cancel keeps the form open, and OK runs StopServer
            // and lets the close go ahead. StopServer only queues the device stops on the thread
            // pool, so they may still be pending when FormClosed ends the process.
            if (MessageBox.Show("关闭服务导致硬件停止运行，是否继续？", "操作确认", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
            else
            {
                StopServer();
            }

        }
        #endregion
        #region 初始化控件状态
        /// <summary>
        /// 初始化控件状态
        /// </summary>
        private void ControlInit()
        {
            //设备列表
            lv_devices.Columns.Add("相机编号");
            // Together with the first column above, these nine columns fix the SubItem indexes
            // used elsewhere. Index 0 is the Id that SelectedItems[0].Text returns, 7 is the
            // receive topic StartSelectDevice subscribes to, and 8 is the status text rewritten by
            // the row's event handlers.
            lv_devices.Columns.Add("设备类型");
            lv_devices.Columns.Add("设备IP");
            lv_devices.Columns.Add("设备端口");
            lv_devices.Columns.Add("绑定端口");
            lv_devices.Columns.Add("车牌主题");
            lv_devices.Columns.Add("发送主题");
            lv_devices.Columns.Add("接收主题");
            lv_devices.Columns.Add("设备状态");
            //控件大小
            ListViewEx.AutoResizeColumnWidth(lv_devices, this);
            //右键菜单（设备列表）
            var contextMenu = new ContextMenuStrip();
            // The context menu calls the same helpers as the menu bar. Add, remove and edit
            // rebuild the list through LoadDevices when they finish.
            contextMenu.Items.Add("添加设备", null, (sender, args) => { AddDevice(); });
            contextMenu.Items.Add("删除设备", null, (sender, args) => RemoveDevice());
            contextMenu.Items.Add("修改设备", null, (sender, args) => EditDevice());
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add("连接设备", null, (sender, args) => StartSelectDevice());
            contextMenu.Items.Add("断开设备", null, (sender, args) => StopSelectDevice());
            // Running this again does not restart connected devices, but it subscribes every
            // receive topic again, adds another "UpCmd" handler per device and raises deviceCount,
            // while the status label keeps its old number.
            contextMenu.Items.Add("开启服务", null, (sender, args) => StartServer());
            contextMenu.Items.Add("停止服务", null, (sender, args) => StopServer());
            contextMenu.Items.Add("配置服务", null, (sender, args) => OptionServer());
            contextMenu.Items.Add("系统设置", null, (sender, args) => ShowSet());
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add("通讯测试", null, (sender, args) => NetTest());
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add("查看设备网络状态", null, (sender, args) => CheckDevice());
            lv_devices.ContextMenuStrip = contextMenu;

            #region 控件初始化化
            //信息列表
            try
            {
                lv_message_service.Columns.Add("时间", 200);
                // A width of -2 sizes the last column to fill the list's remaining width.
                lv_message_service.Columns.Add("消息内容", -2);
                lv_message_service.ContextMenuStrip = new ContextMenuStrip();
                // Clears only the displayed messages. Nothing is removed from the log.
                lv_message_service.ContextMenuStrip.Items.Add("清除信息", null, (object sender, EventArgs e) => lv_message_service.Items.Clear());

            }
            catch (Exception exception)
            {
                Log.Write(exception.Message);
            }
            #endregion
        }
        #endregion

        #region 设备服务操作

        /// <summary>
        /// 加载设备列表
        /// </summary>
        private void LoadDevices()
        {
            // The detach actions run before the rows are rebuilt, so each device ends up with at
            // most one set of this form's handlers. Without them, every refresh after add, edit,
            // remove or the refresh menu would add another set, and each event would write its
            // message several times. The tiles are not rebuilt here.
            detachDevices.ForEach(detach => detach());
            detachDevices.Clear();
            lv_devices.Items.Clear();
            foreach (var device in DeviceInstance.GetInstances())
            {
                LoadDeviceToList(device);
            }
        }
        /// <summary>
        /// 加载设备至列表
        /// </summary>
        /// <param name="device"></param>
        private void LoadDeviceToList(Device device)
        {
            // Builds one row of nine strings in column order. The event delegates capture lvItem,
            // so each one updates its own row however many rows are added later. Every handler
            // attached is recorded in detachDevices so the next LoadDevices can remove it.
            try
            {
                //插入数据
                var items = new string[]
                {
                device.Id, device.Type, device.Ip,
                device.Port.ToString(), device.BindPort.ToString(), device.plateNumTop, device.SendTop, device.ReciveTop,
                    device.ServiceState ?"已连接":"已断开"
                };

                var lvItem = new ListViewItem(items);
                // The starting colours follow ServiceState: white for connected, and white text on
                // red for disconnected, the same colours the started and stopped actions set
                // later.
                if (device.ServiceState)
                {
                    lvItem.BackColor = Color.White;
                    lvItem.ForeColor = Control.DefaultForeColor;
                }
                else
                {
                    lvItem.BackColor = Color.Red;
                    lvItem.ForeColor = Color.White;
                }

                lv_devices.Items.Add(lvItem);

                //添加设备事件
                Action started = delegate
                {
                    // Index 8 is the status column, the ninth string in items.
                    lvItem.SubItems[8].Text = "已连接";
                    lvItem.BackColor = Color.White;
                    lvItem.ForeColor = Control.DefaultForeColor;
                    WriteServiceMessage($"设备 {device.Id} 通讯中", MessageLevel.Success);
                };
                Action stopped = delegate
                {
                    lvItem.SubItems[8].Text = "已断开";
                    lvItem.ForeColor = Color.White;
                    lvItem.BackColor = Color.Red;
                    WriteServiceMessage($"设备 {device.Id} 断开", MessageLevel.Error);
                };
                // Device events come on pool threads; the row is changed on the UI thread alone.
                Device.StateChange onStart = delegate { if (InvokeRequired) BeginInvoke(started); else started(); };
                Device.StateChange onStop = delegate { if (InvokeRequired) BeginInvoke(stopped); else stopped(); };
                // Online, offline and error events only write to the service list, which marshals
                // itself to the UI thread. They leave the row unchanged.
                Device.StateChange onLine = delegate { WriteServiceMessage($"设备 {device.Id} 上线", MessageLevel.Success); };
                Device.StateChange offLine = delegate { WriteServiceMessage($"设备 {device.Id} 掉线", MessageLevel.Error); };
                Device.ReceiveMessage onError = delegate(string error)
                {
                    WriteServiceMessage($"设备 {device.Id} 报错：{error}", MessageLevel.Error);

                   
                };
                // Device data follows this route: WriteDeviceMessage, then OnDataReceived, then
                // ProcessReceivedData, which updates the tile's info label.
                Device.ReceiveMessage onMessage = delegate(string message) { WriteDeviceMessage(device, message); };
                device.OnStart += onStart;
                device.OnStop += onStop;
                device.OnLine += onLine;
                device.OffLine += offLine;
                device.OnError += onError;
                device.OnMessage += onMessage;
                // The closure holds the same delegate instances that were added. -= only removes a
                // delegate equal to the one subscribed, so delegates newly built at detach time
                // would not match.
                detachDevices.Add(() =>
                {
                    device.OnStart -= onStart;
                    device.OnStop -= onStop;
                    device.OnLine -= onLine;
                    device.OffLine -= offLine;
                    device.OnError -= onError;
                    device.OnMessage -= onMessage;
                });
            }
            catch (Exception ex)
            {
                // A failure here is only logged. If it comes after the row is added, the row stays
                // in the list without its event handlers.
                Log.Write(ex.Message);
            }
            
        }
        /// <summary>
        /// 添加设备
        /// </summary>
        private void AddDevice()
        {
            // Passes null instead of a stored device. The Closed handler reloads the list before
            // ShowDialog returns. Dispose follows because a form shown modally is not disposed
            // when it closes.
            var frm = new FormDevice(null);
            frm.Closed += delegate { LoadDevices(); };
            frm.ShowDialog();
            frm.Dispose();
        }
        /// <summary>
        /// 编辑设备
        /// </summary>
        private void EditDevice()
        {
            // Refuses while the selected device is connected. The device is found in DeviceStore
            // by the row's Id. If the store has no such Id, Find returns null and FormDevice
            // receives null.
            if (!CheckSelectDevice(true))
                return;
            var item = DeviceStore.Devices.Find(d => d.Id == lv_devices.SelectedItems[0].Text);
            var frm = new FormDevice(item);
            frm.Closed += delegate { LoadDevices(); };
            frm.ShowDialog();
            frm.Dispose();
        }
        /// <summary>
        /// 删除设备
        /// </summary>
        private void RemoveDevice()
        {
            // Refuses while the selected device is connected, then asks for confirmation. The
            // instance is removed first, then the store entry, and then the store is saved. If
            // Find returns null, device.Id throws and the exception is only logged. The list is
            // reloaded in every case, but the device's tile in the graphics tab stays.
            if (!CheckSelectDevice(true))
                return;
            if (MessageBox.Show("确定要删除该设备吗？", "操作确认", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) ==
                DialogResult.Cancel)
                return;
            var device = DeviceStore.Devices.Find(item => item.Id == lv_devices.SelectedItems[0].Text);
            try
            {
                DeviceInstance.RemoveInstance(device.Id);
                DeviceStore.Remove(device);
                DeviceStore.Save();
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }
            LoadDevices();

        }
        /// <summary>
        /// 添加设备EXCL
        /// </summary>
        private void AddDeviceByExcel()
        {
            // GetData supplies the table. When it returns null, no import window opens.
            DataTable dt = GetData();
            if (dt != null)
            {
                ExcelChannel excelChannel = new ExcelChannel(dt);
                excelChannel.ShowDialog();
                excelChannel.Dispose();
                excelChannel.Close();
            }
        }
        /// <summary>
        /// 导出设备EXCL模板
        /// </summary>
        /// <param name="deviceList"></param>
        private void ExportExcel(params List<Device>[] deviceList)
        {
            // Reads only deviceList[0], so with no argument the table holds only capability names.
            // The seventh column lists DeviceAbility names by row index: existing rows are filled
            // first, then rows holding only that column are appended. With 2 devices and 5 names
            // there are 5 rows, and the last 3 are blank except column 7.
            DataTable dtExcel = new DataTable();
            dtExcel.Columns.Add("设备编号");
            dtExcel.Columns.Add("设备类型");
            dtExcel.Columns.Add("设备IP");
            dtExcel.Columns.Add("设备端口号");
            dtExcel.Columns.Add("绑定端口号");
            dtExcel.Columns.Add("车牌主题");
            dtExcel.Columns.Add("设备类型(导入时需删除)");
            if (deviceList.Length > 0)
            {
                for (int i = 0; i < deviceList[0].Count; i++)
                {
                    DataRow row = dtExcel.NewRow();
                    row["设备编号"] = deviceList[0][i].Id;
                    row["设备类型"] = deviceList[0][i].Type;
                    row["设备IP"] = deviceList[0][i].Ip;
                    row["设备端口号"] = deviceList[0][i].Port.ToString();
                    row["绑定端口号"] = deviceList[0][i].BindPort.ToString();
                    // A null or empty plate topic is written as "", so the cell is blank either
                    // way.
                    if (!String.IsNullOrEmpty(deviceList[0][i].plateNumTop))
                    {
                        row["车牌主题"] = deviceList[0][i].plateNumTop;
                    }
                    else
                    {
                        row["车牌主题"] = "";
                    }
                    dtExcel.Rows.Add(row);
                }

            }
            for (int i = 0; i < DeviceAbility.Devices.Count; i++)
            {
                if (i < dtExcel.Rows.Count)
                {
                    dtExcel.Rows[i][6] = DeviceAbility.Devices[i].Name;
                }
                else
                {
                    DataRow row = dtExcel.NewRow();
                    row[6] = DeviceAbility.Devices[i].Name;
                    dtExcel.Rows.Add(row);
                }
            }
            SaveFileDialog sfd = new SaveFileDialog();
            // Excel opens tab-separated text under .xls; it refuses it as .xlsx.
            sfd.Filter = "Excel(*.xls)|*.xls";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                var path = sfd.FileName;
                // FileMode.Create replaces any existing file. sw.Close also closes this stream.
                FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                // The file is tab-separated text in GB2312. Each row, including the header,
                // ends with a trailing tab.
                StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("gb2312"));
                var strLine = new StringBuilder();
                for (int i = 0; i < dtExcel.Columns.Count; i++)
                {
                    strLine.Append(dtExcel.Columns[i].ColumnName + "\t");
                }
                strLine.Append(Environment.NewLine);
                for (int i = 0; i < dtExcel.Rows.Count; i++)
                {
                    for (int k = 0; k < dtExcel.Columns.Count; k++)
                    {
                        // Values are written unescaped, so a tab or line break inside a value
                        // moves the following cells.
                        strLine.Append(dtExcel.Rows[i][k] + "\t");
                    }
                    strLine.Append(Environment.NewLine);
                }
                sw.Write(strLine);
                sw.Flush();
                sw.Close();
                MessageBox.Show("导出完成，文件存于：" + path);
            }

        }
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);
        /// <summary>
        /// 杀死指定excel进程
        /// </summary>
        /// <param name="excel"></param>
        private static void Kill(Microsoft.Office.Interop.Excel.Application excel)
        {
            // GetWindowThreadProcessId writes the owning process id into processId, and that process is
            // then killed.
            IntPtr hwnd = new IntPtr(excel.Hwnd);
            GetWindowThreadProcessId(hwnd, out int processId);
            // GetProcessById throws ArgumentException if no process with that id is running.
            Process.GetProcessById(processId).Kill();
        }
        /// <summary>
        /// 开启服务
        /// </summary>
        private void StartServer()
        {
            // For each device this counts it, subscribes its receive topic, starts it and its
            // state check when it is not connected, and registers an "UpCmd" handler. The tasks
            // are not awaited, so failures inside Start or CheckState never reach this catch. A
            // synchronous exception, such as one from ClientSubscribeTopic, skips all the devices
            // after it.
            try
            {
                foreach (var device in DeviceInstance.GetInstances())
                {
                    deviceCount++;
                    client.ClientSubscribeTopic(device.ReciveTop);
                    if (!device.ServiceState)
                    {
                        Task.Run(() => device.Start());
                        // Start and CheckState run as two separate pool tasks, with no ordering
                        // between them.
                        Task.Run(() => device.CheckState());
                    }
                    // Each call registers another handler under the name "UpCmd" plus the Id. The
                    // handler's body leaves the string unused.
                    device.AddEventHandler<string>("UpCmd" + device.Id, (s) =>
                    {
                       

                    });
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                MessageBox.Show("服务启动失败，原因：" + ex.Message);
            }
        }
        /// <summary>
        /// 停止服务
        /// </summary>
        private void StopServer()
        {
            // Stop is queued only for connected devices, but every device's receive topic is
            // unsubscribed. A synchronous exception leaves the remaining devices untouched.
            try
            {
                foreach (var device in DeviceInstance.GetInstances())
                {
                    if (device.ServiceState)
                        Task.Run(() => device.Stop());
                    client.ClientUnSubscribeTopic(device.ReciveTop);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                MessageBox.Show("服务停止失败，原因：" + ex.Message);
            }
        }
        /// <summary>
        /// 设置MQTT客户端配置
        /// </summary>
        private void OptionServer()
        {
            // Reloads mqtt.json before opening the options window without blocking. The running
            // client is not restarted here.
            MqttStore.Load(Application.StartupPath + "\\mqtt.json");
            FormShowOption frm = new FormShowOption();
            frm.Show();
        }
        /// <summary>
        /// 设置
        /// </summary>
        private void ShowSet()
        {
            // Opened modally. The method returns when the settings window closes.
            Formset frm = new Formset();
            frm.ShowDialog();

        }

        /// <summary>
        /// 开启所选择的设备
        /// </summary>
        private void StartSelectDevice()
        {
            try
            {
                // With false, only the presence of a selected row is checked.
                if (!CheckSelectDevice(false))
                    return;
                var deviceId = lv_devices.SelectedItems[0].Text;
                StartDevice(deviceId);
                var receiveTopic = lv_devices.SelectedItems[0].SubItems[7].Text;
                // The topic comes from column 7 of the row. It is subscribed even when StartDevice
                // reports that the device is already connected or fails, because StartDevice
                // handles its own errors.
                client.ClientSubscribeTopic(receiveTopic);
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// 停止所选择的设备
        /// </summary>
        private void StopSelectDevice()
        {
            if (!CheckSelectDevice(false))
                return;
            var deviceId = lv_devices.SelectedItems[0].Text;
            // Only the device is stopped. Its receive topic stays subscribed, unlike in
            // StopServer.
            StopDevice(deviceId);
        }
        /// <summary>
        /// 检查当前选择设备网络状态
        /// </summary>
        private void CheckDevice()
        {
            try
            {
                if (!CheckSelectDevice(false))
                    return;
                // The IP comes from DeviceStore, not from the list row. A missing entry leaves
                // item null, and the NullReferenceException is logged and shown.
                var item = DeviceStore.Devices.Find(d => d.Id == lv_devices.SelectedItems[0].Text);
                string ip = item.Ip;
                // Quotes are stripped and the address is wrapped in quotes, so it reaches ping.exe
                // as a single argument. A null address becomes "".
                string argument = "\"" + (ip ?? "").Replace("\"", "") + "\"";
                Process.Start("ping.exe", argument);
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                MessageBox.Show(ex.Message);
            }
           
        }
        /// <summary>
        /// 网络通讯测试
        /// </summary>
        private void NetTest()
        {
            // Not inside a try, so a missing test executable throws out of the context menu
            // handler.
            Process.Start(Application.StartupPath + "\\MQTEST\\MQTTClientest.exe");
        }
        /// <summary>
        /// 给指定设备开启服务
        /// </summary>
        /// <param name="deviceId"></param>
        private void StartDevice(string deviceId)
        {
            try
            {
                var device = DeviceInstance.GetInstance(deviceId);
                if (device == null)
                    throw new Exception($"未创建编号为 {deviceId} 的设备实例");
                if (device.ServiceState)
                {
                    MessageBox.Show("该设备已经连接");
                    return;
                }
                // Queued and not awaited, so the method returns before the device connects. The
                // row is updated later by the OnStart handler.
                Task.Run(() => device.Start());

                Task.Run(() => device.CheckState());
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 停止指定设备服务
        /// </summary>
        /// <param name="deviceId"></param>
        private void StopDevice(string deviceId)
        {
            try
            {
                var device = DeviceInstance.GetInstance(deviceId);
                if (device == null)
                    throw new Exception($"未创建编号为 {deviceId} 的设备实例");
                // A device that is already disconnected is only reported, and Stop is not queued.
                if (!device.ServiceState)
                {
                    MessageBox.Show("该设备已经断开连接");
                    return;
                }
                Task.Run(() => device.Stop());
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region 辅助函数
        /// <summary>
        /// 检查当前选择的设备（是否有选择设备，设备是否已经运行）
        /// </summary>
        /// <param name="checkRunning">检查设备时是否检查其条件</param>
        /// <returns></returns>
        private bool CheckSelectDevice(bool checkRunning = false)
        {
            // The list allows a single selection, so SelectedItems[0] is the only selected row.
            // With checkRunning true, a connected instance also blocks the action. A selected row
            // whose Id has no instance passes.
            if (lv_devices.SelectedItems.Count == 0)
            {
                MessageBox.Show("请先选中一条记录");
                return false;
            }
            if (checkRunning)
            {
                var deviceId = lv_devices.SelectedItems[0].Text;
                var instance = DeviceInstance.GetInstance(deviceId);
                if (instance != null && instance.ServiceState)
                {
                    MessageBox.Show("请先断开设备连接");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 列表框中写信息
        /// </summary>
        /// <param name="device"></param>
        /// <param name="message"></param>
        private void WriteDeviceMessage(Device device, string message)
        {
            try
            {
                // Device events come on pool threads; the lists and tiles are written on the UI thread alone.
                if (InvokeRequired)
                {
                    // Re-posts the same call to the UI thread and returns at once, so the device
                    // thread does not wait for the list update.
                    BeginInvoke(new Action(() => WriteDeviceMessage(device, message)));
                    return;
                }
                var listLock = "a locker";

                lock (listLock)
                {
                    if (ls_message_device.Items.Count > 42)
                    {
                        ls_message_device.Items.Clear();
                    }
                    // The device part is the Id, a space, the IP, a colon and the port. The
                    // message text follows " 数据:".
                    ls_message_device.Items.Add("日期: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "  设备:  " + string.Format("{0} {1}:{2}", device.Id, device.Ip, device.Port) + " 数据:" +
                                                message);
                    // Raised synchronously on the UI thread, so ProcessReceivedData updates the
                    // tile before the list scrolls.
                    OnDataReceived(device.Id + ":" + message);
                    // Selecting the last line scrolls it into view, and resetting to -1 then
                    // removes the highlight.
                    ls_message_device.SelectedIndex = ls_message_device.Items.Count - 1;
                    ls_message_device.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// 写消息至消息列表
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageLevel"></param>
        private void WriteServiceMessage(string message, MessageLevel messageLevel)
        {
            if (InvokeRequired)
            {
                // Same marshalling as WriteDeviceMessage. Any thread may call this method.
                BeginInvoke(new Action(() => WriteServiceMessage(message, messageLevel)));
                return;
            }
            var listLock = "a locker";
            lock (listLock)
            {
                string[] items = { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss "), message };
                ListViewItem lvItem = new ListViewItem(items);
                // Errors are red, success green and warnings yellow. Any other level uses the
                // default control text colour.
                switch (messageLevel)
                {
                    case MessageLevel.Error:
                        lvItem.ForeColor = Color.Red;
                        break;
                    case MessageLevel.Success:
                        lvItem.ForeColor = Color.Green;
                        break;
                    case MessageLevel.Warning:
                        lvItem.ForeColor = Color.Yellow;
                        break;
                    default:
                        lvItem.ForeColor = Control.DefaultForeColor;
                        break;
                }

                lv_message_service.Items.Add(lvItem);
                // The check runs after the add, so the 51st line empties the list, itself
                // included. From 50 lines, the add makes 51 and the list becomes 0. It therefore
                // holds 0 to 50 lines.
                if (lv_message_service.Items.Count > 50)
                {
                    lv_message_service.Items.Clear();
                }
                // EnsureVisible is skipped when one line or none is in the list, and before the list has a
                // window (as Windows does; under Mono it would throw on the messages the constructor writes).
                if (lv_message_service.Items.Count > 1 && lv_message_service.IsHandleCreated)
                {
                    lv_message_service.EnsureVisible(lv_message_service.Items.Count - 1);
                }
            }
        }
        #endregion

        #region 菜单区域事件
        /// <summary>
        /// 添加设备菜单项事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tsm_add_device_Click(object sender, EventArgs e)
        {
            AddDevice();
        }

        /// <summary>
        /// 删除设备菜单项事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tsm_remove_device_Click(object sender, EventArgs e)
        {
            RemoveDevice();
        }

        /// <summary>
        /// 刷新列表项事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tsm_load_device_Click(object sender, EventArgs e)
        {
            LoadDevices();
        }
        /// <summary>
        /// 关于软件
        /// </summary>
        private void Tsm_about_Click(object sender, EventArgs e)
        {

        }

        private void Tsm_start_service_Click(object sender, EventArgs e)
        {
            // Same as the context menu's start item, with the same repeat effects on subscriptions
            // and deviceCount.
            StartServer();
        }

        private void Tsm_stop_service_Click(object sender, EventArgs e)
        {
            StopServer();
        }

        private void Tsm_setting_Click(object sender, EventArgs e)
        {
            // Same steps as OptionServer.
            MqttStore.Load(Application.StartupPath + "\\mqtt.json");
            FormShowOption frm = new FormShowOption();
            frm.Show();
        }

        private void tsm_help_Click(object sender, EventArgs e)
        {
        }

        private void toolStripStatusLabel1_Click(object sender, EventArgs e)
        {

        }

        #endregion

        #region 接收消息事件
        public void ProcessReceivedData(string data)
        {
            // The payload is built in WriteDeviceMessage as "Id:message" and is split at the first
            // ':', so "C1:a:b" shows "a:b". A payload with no colon throws
            // IndexOutOfRangeException here.
            string deviceID = data.Split(':')[0];
            // The count of 2 keeps any further colons inside the message.
            string message = data.Split(new[] { ':' }, 2)[1];
            // Walks from tabPage4 to its panels, their group boxes and then the labels, setting
            // every label named "lb_ConCon" plus the Id. A device with no tile changes nothing.
            // The cast holds because tiles contain only labels.
            foreach (var item in tabPage4.Controls)
            {
                if (item is Panel)
                {
                    Panel pl = (Panel)item;
                    foreach (var items in pl.Controls)
                    {
                        if (items is GroupBox)
                        {
                            GroupBox gb = (GroupBox)items;
                            foreach (var its in gb.Controls)
                            {
                                Label lb = (Label)its;
                                if (lb.Name == "lb_ConCon" + deviceID)
                                {
                                    lb.Text = message;
                                }
                            }
                        }
                    }
                }
            }


        }
        #endregion

        #region 搜索
        private void btn_Search_Click(object sender, EventArgs e)
        {
            var k = 0;
            // Clears the old tile panels, then builds a new panel with only the matching devices,
            // using ShowInfo's layout.
            foreach (var item in tabPage4.Controls)
            {
                if (item is Panel)
                {
                    this.Controls.Remove((Panel)item);

                    ((Panel)item).Dispose();
                }
            }

            var panel = new Panel();
            panel.Name = "pl_image";
            panel.AutoScroll = true;
            panel.Width = tabPage4.Width;
            panel.Height = tabPage4.Height;
            panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel.Location = new Point(0, 20);
            foreach (var item in DeviceInstance.GetInstances())
            {
                // Empty text shows every device. Otherwise the Id must contain the trimmed text,
                // case-sensitively. Text of only spaces is not "", but it trims to "", and every
                // Id contains "", so all devices are shown.
                if (tb_Search.Text == "" || item.Id.Contains(tb_Search.Text.Trim()))
                {
                    GroupBox tile = new GroupBox();
                    tile.ForeColor = Color.White;
                    tile.Text = item.Type;
                    tile.Name = "gb_" + item.Id;
                    tile.Width = 300;
                    tile.Height = 170;
                    Label lb = new Label();
                    lb.Name = "lb_name" + k.ToString();
                    lb.Text = "设备名称";
                    lb.Size = new Size(100, 30);
                    lb.Location = new Point(10, 20);
                    Label lb_title = new Label();
                    lb_title.Text = item.Id;
                    lb_title.Name = item.Id;
                    lb_title.Size = new Size(100, 30);
                    lb_title.Location = new Point(110, 20);
                    Label lb2 = new Label();
                    lb2.Name = "lb_Ip" + item.Ip;

                    lb2.Text = "Ip地址";
                    lb2.Size = new Size(100, 30);
                    lb2.Location = new Point(10, 50);
                    Label lb_IpCont = new Label();
                    lb_IpCont.Name = "lb_IpCont" + item.Ip;
                    lb_IpCont.Text = item.Ip + ":" + item.Port;
                    lb_IpCont.Size = new Size(140, 30);
                    lb_IpCont.Location = new Point(110, 50);
                    Label lb3 = new Label();
                    lb3.Name = "lb_con" + item.Id;

                    lb3.Text = "设备信息";
                    lb3.Size = new Size(100, 30);
                    lb3.Location = new Point(10, 80);
                    Label lb_cont = new Label();
                    lb_cont.Name = "lb_ConCon" + item.Id;
                    lb_cont.Text = "";
                    lb_cont.Size = new Size(180, 50);
                    lb_cont.Location = new Point(110, 80);
                    tile.Controls.Add(lb);
                    tile.Controls.Add(lb_title);
                    tile.Controls.Add(lb2);
                    tile.Controls.Add(lb_IpCont);
                    tile.Controls.Add(lb3);
                    tile.Controls.Add(lb_cont);
                    if (k == 0)
                    {
                        tile.Location = new Point(20, 20);
                    }
                    else
                    {
                        // k counts only matched devices, so the matches are packed with no gaps.
                        // The third match (k = 2) sits at x = 300 * 2 + 20 = 620.
                        tile.Location = new Point(tile.Width * (k % 6) + 20, 20 + tile.Height * (k / 6));
                    }
                    k++;
                    panel.Controls.Add(tile);
                }
            }
            // From now on ProcessReceivedData finds tiles only for the devices that matched, and
            // messages from the others change nothing.
            tabPage4.Controls.Add(panel);
        }
        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Environment.Exit(0) ends the process with exit code 0 and does not return. Pool
                // tasks, such as device stops still queued by StopServer, are not waited for.
                Environment.Exit(0);
                timer_deleteLogFile.Stop();
                Application.Exit();
            }
            catch (Exception)
            {
            }


        }

        #endregion

        private void FormMain_HelpButtonClicked(object sender, CancelEventArgs e)
        {

        }
    }
}
