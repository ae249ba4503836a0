/*
 * Imports devices from a tab-separated text file that the user picks. GetData turns the file into
 * a DataTable, using the first line as column names. ExcelChannel then shows that table and, on
 * import, builds a DeviceMeta from each row whose first cell is not blank. Each device is added to
 * both DeviceStore and DeviceInstance, and the store is saved once after all rows.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Hardware;

namespace ServiceManager
{
    /// <summary>
    /// 导入设备：显示从导出模板读入的行，确定后逐行添加为设备
    /// </summary>
    public class ExcelChannel : Form
    {
        private readonly DataTable table;

        public ExcelChannel(DataTable table)
        {
            this.table = table;
            Text = "导入设备";
            ClientSize = new Size(700, 400);
            var grid = new DataGridView { DataSource = table, Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            var ok = new Button { Text = "导入", Dock = DockStyle.Bottom, Height = 30 };
            ok.Click += btn_OK_Click;
            Controls.Add(grid);
            Controls.Add(ok);
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            try
            {
                // 列顺序同导出模板：设备编号、设备类型、设备IP、设备端口号、绑定端口号、车牌主题
                foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => !string.IsNullOrWhiteSpace(r[0].ToString())))
                {
                    var meta = new DeviceMeta
                    {
                        Id = row[0].ToString().Trim(),
                        Type = row[1].ToString().Trim(),
                        Ip = row[2].ToString().Trim(),
                        Port = int.Parse(row[3].ToString()),
                        BindPort = int.Parse(row[4].ToString()),
                        plateNumTop = row[5].ToString().Trim()
                    };
                    DeviceStore.Add(meta);
                    DeviceInstance.AddInstance(DeviceInstance.CreateInstance(meta));
                }
                DeviceStore.Save();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }

    public partial class FormMain
    {
        /// <summary>
        /// 读取导出的设备模板（制表符分隔、gb2312编码、首行为列名）
        /// </summary>
        private DataTable GetData()
        {
            var ofd = new OpenFileDialog { Filter = "Excel(*.xls)|*.xls" };
            // Returns null when the dialog is cancelled.
            if (ofd.ShowDialog() != DialogResult.OK) return null;
            var lines = File.ReadAllLines(ofd.FileName, Encoding.GetEncoding("gb2312"));
            var dt = new DataTable();
            // TrimEnd drops a trailing tab so it creates no empty column; "a\tb\t" gives columns a
            // and b.
            foreach (var name in lines[0].TrimEnd('\t').Split('\t'))
            {
                dt.Columns.Add(name);
            }
            foreach (var line in lines.Skip(1).Where(l => l.Trim() != ""))
            {
                // Extra fields beyond the header count are cut off; a shorter line fills only the
                // leading columns.
                dt.Rows.Add(line.Split('\t').Take(dt.Columns.Count).ToArray());
            }
            return dt;
        }
    }
}
