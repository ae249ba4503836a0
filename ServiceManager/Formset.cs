/*
 * Edits four system settings stored as string values in a small JSON file. The constructor fills
 * the fields from the file when it exists. OK rebuilds the whole object from the fields and
 * overwrites the file, creating its folder if needed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceManager
{
    /// <summary>
    /// 系统设置：程序目录下Config\SetInfor.json，日志和图片清理程序读取这些设置
    /// </summary>
    public class Formset : Form
    {
        private readonly string file = Path.Combine(Application.StartupPath, "Config", "SetInfor.json");
        private readonly TextBox tb_SleepTime = new TextBox { Name = "tb_SleepTime" };
        private readonly TextBox tb_LogKeepDays = new TextBox { Name = "tb_LogKeepDays" };
        private readonly TextBox tb_ImageKeepDays = new TextBox { Name = "tb_ImageKeepDays" };
        private readonly CheckBox cb_SelfStart = new CheckBox { Name = "cb_SelfStart", Text = "开机自启动" };

        public Formset()
        {
            Text = "系统设置";
            FormFields.Add(this, "间隔时间", tb_SleepTime, 0);
            FormFields.Add(this, "日志保存天数", tb_LogKeepDays, 1);
            FormFields.Add(this, "图片保存天数", tb_ImageKeepDays, 2);
            FormFields.Add(this, "", cb_SelfStart, 3);
            FormFields.Buttons(this, 4).Click += btn_OK_Click;
            if (File.Exists(file))
            {
                // Each value is read as a string; a missing key casts to null and leaves its box
                // empty.
                var jo = JObject.Parse(File.ReadAllText(file));
                tb_SleepTime.Text = (string)jo["SleepTime"];
                tb_LogKeepDays.Text = (string)jo["LogKeepDays"];
                tb_ImageKeepDays.Text = (string)jo["ImageKeepDays"];
                // Compared against "True", the form bool.ToString writes on save.
                cb_SelfStart.Checked = (string)jo["IsHadSetingSelfStart"] == "True";
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            try
            {
                var jo = new JObject
                {
                    ["SleepTime"] = int.Parse(tb_SleepTime.Text).ToString(),
                    ["LogKeepDays"] = int.Parse(tb_LogKeepDays.Text).ToString(),
                    ["ImageKeepDays"] = int.Parse(tb_ImageKeepDays.Text).ToString(),
                    ["IsHadSetingSelfStart"] = cb_SelfStart.Checked.ToString()
                };
                // Creates the Config folder on first save.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, jo.ToString(Formatting.Indented));
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
