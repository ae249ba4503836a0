namespace ServiceManager
{
    partial class FormMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.panel1 = new System.Windows.Forms.Panel();
            this.ls_message_devicetest = new System.Windows.Forms.TabControl();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.lv_devices = new System.Windows.Forms.ListView();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.lv_message_service = new System.Windows.Forms.ListView();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.ls_message_device = new System.Windows.Forms.ListBox();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.lb_Search = new System.Windows.Forms.Label();
            this.btn_Search = new System.Windows.Forms.Button();
            this.tb_Search = new System.Windows.Forms.TextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.设备ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_add_device = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_remove_device = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_load_device = new System.Windows.Forms.ToolStripMenuItem();
            this.服务管理ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_start_service = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_stop_service = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsm_setting = new System.Windows.Forms.ToolStripMenuItem();
            this.设备插件ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_load_plugin = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_unload_plugin = new System.Windows.Forms.ToolStripMenuItem();
            this.关于ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_help = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_about = new System.Windows.Forms.ToolStripMenuItem();
            this.tsm_view_logs = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tssl_service_status = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tssl_DeviceNum = new System.Windows.Forms.ToolStripStatusLabel();
            this.tm_review = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.ls_message_devicetest.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ls_message_devicetest);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(900, 416);
            this.panel1.TabIndex = 4;
            // 
            // ls_message_devicetest
            // 
            this.ls_message_devicetest.Controls.Add(this.tabPage3);
            this.ls_message_devicetest.Controls.Add(this.tabPage1);
            this.ls_message_devicetest.Controls.Add(this.tabPage2);
            this.ls_message_devicetest.Controls.Add(this.tabPage4);
            this.ls_message_devicetest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ls_message_devicetest.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ls_message_devicetest.Location = new System.Drawing.Point(0, 0);
            this.ls_message_devicetest.Name = "ls_message_devicetest";
            this.ls_message_devicetest.SelectedIndex = 0;
            this.ls_message_devicetest.Size = new System.Drawing.Size(900, 416);
            this.ls_message_devicetest.TabIndex = 1;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.lv_devices);
            this.tabPage3.Location = new System.Drawing.Point(4, 24);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(892, 388);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "设备列表";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // lv_devices
            // 
            this.lv_devices.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lv_devices.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lv_devices.FullRowSelect = true;
            this.lv_devices.GridLines = true;
            this.lv_devices.HideSelection = false;
            this.lv_devices.Location = new System.Drawing.Point(1, 2);
            this.lv_devices.MultiSelect = false;
            this.lv_devices.Name = "lv_devices";
            this.lv_devices.Size = new System.Drawing.Size(890, 365);
            this.lv_devices.TabIndex = 1;
            this.lv_devices.UseCompatibleStateImageBehavior = false;
            this.lv_devices.View = System.Windows.Forms.View.Details;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.lv_message_service);
            this.tabPage1.Location = new System.Drawing.Point(4, 24);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(892, 388);
            this.tabPage1.TabIndex = 1;
            this.tabPage1.Text = "服务消息";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // lv_message_service
            // 
            this.lv_message_service.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lv_message_service.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lv_message_service.FullRowSelect = true;
            this.lv_message_service.GridLines = true;
            this.lv_message_service.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_message_service.HideSelection = false;
            this.lv_message_service.Location = new System.Drawing.Point(1, 1);
            this.lv_message_service.Name = "lv_message_service";
            this.lv_message_service.Size = new System.Drawing.Size(890, 366);
            this.lv_message_service.TabIndex = 0;
            this.lv_message_service.UseCompatibleStateImageBehavior = false;
            this.lv_message_service.View = System.Windows.Forms.View.Details;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.ls_message_device);
            this.tabPage2.Location = new System.Drawing.Point(4, 24);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(892, 388);
            this.tabPage2.TabIndex = 0;
            this.tabPage2.Text = "设备消息";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // ls_message_device
            // 
            this.ls_message_device.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ls_message_device.FormattingEnabled = true;
            this.ls_message_device.ItemHeight = 14;
            this.ls_message_device.Location = new System.Drawing.Point(1, 1);
            this.ls_message_device.Name = "ls_message_device";
            this.ls_message_device.Size = new System.Drawing.Size(890, 368);
            this.ls_message_device.TabIndex = 0;
            // 
            // tabPage4
            // 
            this.tabPage4.AutoScroll = true;
            this.tabPage4.BackColor = System.Drawing.Color.Black;
            this.tabPage4.Controls.Add(this.lb_Search);
            this.tabPage4.Controls.Add(this.btn_Search);
            this.tabPage4.Controls.Add(this.tb_Search);
            this.tabPage4.Location = new System.Drawing.Point(4, 24);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(892, 388);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "图形列表";
            // 
            // lb_Search
            // 
            this.lb_Search.AutoSize = true;
            this.lb_Search.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.lb_Search.Location = new System.Drawing.Point(32, 18);
            this.lb_Search.Name = "lb_Search";
            this.lb_Search.Size = new System.Drawing.Size(63, 14);
            this.lb_Search.TabIndex = 2;
            this.lb_Search.Text = "查找设备";
            // 
            // btn_Search
            // 
            this.btn_Search.Location = new System.Drawing.Point(335, 13);
            this.btn_Search.Name = "btn_Search";
            this.btn_Search.Size = new System.Drawing.Size(75, 24);
            this.btn_Search.TabIndex = 1;
            this.btn_Search.Text = "查找";
            this.btn_Search.UseVisualStyleBackColor = true;
            this.btn_Search.Click += new System.EventHandler(this.btn_Search_Click);
            // 
            // tb_Search
            // 
            this.tb_Search.Location = new System.Drawing.Point(101, 13);
            this.tb_Search.Name = "tb_Search";
            this.tb_Search.Size = new System.Drawing.Size(228, 23);
            this.tb_Search.TabIndex = 0;
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.设备ToolStripMenuItem,
            this.服务管理ToolStripMenuItem,
            this.设备插件ToolStripMenuItem,
            this.关于ToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(984, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // 设备ToolStripMenuItem
            // 
            this.设备ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsm_add_device,
            this.tsm_remove_device,
            this.tsm_load_device});
            this.设备ToolStripMenuItem.Name = "设备ToolStripMenuItem";
            this.设备ToolStripMenuItem.Size = new System.Drawing.Size(85, 20);
            this.设备ToolStripMenuItem.Text = "设备管理(&D)";
            // 
            // tsm_add_device
            // 
            this.tsm_add_device.Name = "tsm_add_device";
            this.tsm_add_device.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
            this.tsm_add_device.Size = new System.Drawing.Size(170, 22);
            this.tsm_add_device.Text = "添加设备";
            this.tsm_add_device.Click += new System.EventHandler(this.Tsm_add_device_Click);
            // 
            // tsm_remove_device
            // 
            this.tsm_remove_device.Name = "tsm_remove_device";
            this.tsm_remove_device.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.U)));
            this.tsm_remove_device.Size = new System.Drawing.Size(170, 22);
            this.tsm_remove_device.Text = "删除设备";
            this.tsm_remove_device.Click += new System.EventHandler(this.Tsm_remove_device_Click);
            // 
            // tsm_load_device
            // 
            this.tsm_load_device.Name = "tsm_load_device";
            this.tsm_load_device.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.tsm_load_device.Size = new System.Drawing.Size(170, 22);
            this.tsm_load_device.Text = "刷新列表";
            this.tsm_load_device.Click += new System.EventHandler(this.Tsm_load_device_Click);
            // 
            // 服务管理ToolStripMenuItem
            // 
            this.服务管理ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsm_start_service,
            this.tsm_stop_service,
            this.toolStripSeparator1,
            this.tsm_setting});
            this.服务管理ToolStripMenuItem.Name = "服务管理ToolStripMenuItem";
            this.服务管理ToolStripMenuItem.Size = new System.Drawing.Size(83, 20);
            this.服务管理ToolStripMenuItem.Text = "服务管理(&S)";
            // 
            // tsm_start_service
            // 
            this.tsm_start_service.Name = "tsm_start_service";
            this.tsm_start_service.Size = new System.Drawing.Size(168, 22);
            this.tsm_start_service.Text = "开启服务";
            this.tsm_start_service.Click += new System.EventHandler(this.Tsm_start_service_Click);
            // 
            // tsm_stop_service
            // 
            this.tsm_stop_service.Name = "tsm_stop_service";
            this.tsm_stop_service.Size = new System.Drawing.Size(168, 22);
            this.tsm_stop_service.Text = "停止服务";
            this.tsm_stop_service.Click += new System.EventHandler(this.Tsm_stop_service_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(165, 6);
            // 
            // tsm_setting
            // 
            this.tsm_setting.Name = "tsm_setting";
            this.tsm_setting.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.tsm_setting.Size = new System.Drawing.Size(168, 22);
            this.tsm_setting.Text = "配置服务";
            this.tsm_setting.Click += new System.EventHandler(this.Tsm_setting_Click);
            // 
            // 设备插件ToolStripMenuItem
            // 
            this.设备插件ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsm_load_plugin,
            this.tsm_unload_plugin});
            this.设备插件ToolStripMenuItem.Name = "设备插件ToolStripMenuItem";
            this.设备插件ToolStripMenuItem.Size = new System.Drawing.Size(83, 20);
            this.设备插件ToolStripMenuItem.Text = "设备插件(&P)";
            // 
            // tsm_load_plugin
            // 
            this.tsm_load_plugin.Name = "tsm_load_plugin";
            this.tsm_load_plugin.Size = new System.Drawing.Size(124, 22);
            this.tsm_load_plugin.Text = "注册插件";
            // 
            // tsm_unload_plugin
            // 
            this.tsm_unload_plugin.Name = "tsm_unload_plugin";
            this.tsm_unload_plugin.Size = new System.Drawing.Size(124, 22);
            this.tsm_unload_plugin.Text = "卸载插件";
            // 
            // 关于ToolStripMenuItem
            // 
            this.关于ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsm_help,
            this.tsm_about,
            this.tsm_view_logs});
            this.关于ToolStripMenuItem.Name = "关于ToolStripMenuItem";
            this.关于ToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.关于ToolStripMenuItem.Text = "帮助(&H)";
            // 
            // tsm_help
            // 
            this.tsm_help.Name = "tsm_help";
            this.tsm_help.Size = new System.Drawing.Size(124, 22);
            this.tsm_help.Text = "使用说明";
            // 
            // tsm_about
            // 
            this.tsm_about.Name = "tsm_about";
            this.tsm_about.Size = new System.Drawing.Size(124, 22);
            this.tsm_about.Text = "关于软件";
            this.tsm_about.Click += new System.EventHandler(this.Tsm_about_Click);
            // 
            // tsm_view_logs
            // 
            this.tsm_view_logs.Name = "tsm_view_logs";
            this.tsm_view_logs.Size = new System.Drawing.Size(124, 22);
            this.tsm_view_logs.Text = "查看日志";
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.tssl_service_status,
            this.toolStripStatusLabel2,
            this.tssl_DeviceNum});
            this.statusStrip1.Location = new System.Drawing.Point(0, 394);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(900, 22);
            this.statusStrip1.TabIndex = 5;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(68, 17);
            this.toolStripStatusLabel1.Text = "服务运行：";
            this.toolStripStatusLabel1.Click += new System.EventHandler(this.toolStripStatusLabel1_Click);
            // 
            // tssl_service_status
            // 
            this.tssl_service_status.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.tssl_service_status.ForeColor = System.Drawing.Color.Red;
            this.tssl_service_status.Name = "tssl_service_status";
            this.tssl_service_status.Size = new System.Drawing.Size(44, 17);
            this.tssl_service_status.Text = "运行中";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(68, 17);
            this.toolStripStatusLabel2.Text = "设备总数：";
            // 
            // tssl_DeviceNum
            // 
            this.tssl_DeviceNum.Name = "tssl_DeviceNum";
            this.tssl_DeviceNum.Size = new System.Drawing.Size(22, 17);
            this.tssl_DeviceNum.Text = "23";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 416);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.menuStrip1);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "硬件服务";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.FormMain_HelpButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.panel1.ResumeLayout(false);
            this.ls_message_devicetest.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 设备ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsm_add_device;
        private System.Windows.Forms.ToolStripMenuItem tsm_remove_device;
        private System.Windows.Forms.ToolStripMenuItem 服务管理ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsm_start_service;
        private System.Windows.Forms.ToolStripMenuItem tsm_stop_service;
        private System.Windows.Forms.ToolStripMenuItem 设备插件ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsm_load_plugin;
        private System.Windows.Forms.ToolStripMenuItem tsm_unload_plugin;
        private System.Windows.Forms.ToolStripMenuItem 关于ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsm_help;
        private System.Windows.Forms.ToolStripMenuItem tsm_about;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel tssl_service_status;
        private System.Windows.Forms.ToolStripMenuItem tsm_setting;
        private System.Windows.Forms.ToolStripMenuItem tsm_view_logs;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem tsm_load_device;
        private System.Windows.Forms.TabControl ls_message_devicetest;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.ListView lv_message_service;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.ListView lv_devices;
        private System.Windows.Forms.ListBox ls_message_device;
        private System.Windows.Forms.Timer tm_review;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.Label lb_Search;
        private System.Windows.Forms.Button btn_Search;
        private System.Windows.Forms.TextBox tb_Search;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripStatusLabel tssl_DeviceNum;
    }
}
