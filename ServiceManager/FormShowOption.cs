/*
 * Edits the MQTT server settings in a dialog. It is prefilled from the first entry of
 * MqttStore.Mqlist when one exists. On OK, a new MqttOpt is built from the fields, added to the
 * store and saved; a parse error shows a message instead.
 */
using System;
using System.Windows.Forms;
using Mqtt;

namespace ServiceManager
{
    /// <summary>
    /// 配置服务：MQTT服务器设置，保存至mqtt.json
    /// </summary>
    public class FormShowOption : Form
    {
        private readonly TextBox tb_Ip = new TextBox { Name = "tb_Ip" };
        private readonly TextBox tb_Port = new TextBox { Name = "tb_Port" };
        private readonly TextBox tb_TimeOut = new TextBox { Name = "tb_TimeOut" };
        private readonly TextBox tb_User = new TextBox { Name = "tb_User" };
        private readonly TextBox tb_Passwd = new TextBox { Name = "tb_Passwd", UseSystemPasswordChar = true };

        public FormShowOption()
        {
            Text = "配置服务";
            FormFields.Add(this, "地址", tb_Ip, 0);
            FormFields.Add(this, "端口", tb_Port, 1);
            FormFields.Add(this, "超时时间", tb_TimeOut, 2);
            FormFields.Add(this, "用户名", tb_User, 3);
            FormFields.Add(this, "密码", tb_Passwd, 4);
            FormFields.Buttons(this, 5).Click += btn_OK_Click;
            // With an empty list the fields start blank.
            if (MqttStore.Mqlist.Count > 0)
            {
                var opt = MqttStore.Mqlist[0];
                tb_Ip.Text = opt.Ip;
                tb_Port.Text = opt.Port.ToString();
                tb_TimeOut.Text = opt.TimeOut.ToString();
                tb_User.Text = opt.User;
                tb_Passwd.Text = opt.Passwd;
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            try
            {
                // The initializer, including both int.Parse calls, runs before Add, so a bad port
                // or timeout adds and saves nothing.
                MqttStore.Add(new MqttOpt
                {
                    Ip = tb_Ip.Text.Trim(),
                    Port = int.Parse(tb_Port.Text),
                    TimeOut = int.Parse(tb_TimeOut.Text),
                    User = tb_User.Text,
                    Passwd = tb_Passwd.Text
                });
                MqttStore.Save();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
