/*
 * Edits one device record in a dialog. With a null device the dialog adds a new record; otherwise
 * it is prefilled from the given record and replaces it. On OK, a new DeviceMeta is built from the
 * fields and an instance is created from it. Only then is the store changed and the instance added
 * or swapped, and the store is saved. Any parse or creation error shows a message and leaves the
 * dialog open.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Hardware;

namespace ServiceManager
{
    /// <summary>
    /// 添加设备（device为null）或修改设备：保存至设备列表文件，并创建或替换设备实例
    /// </summary>
    public class FormDevice : Form
    {
        private readonly DeviceMeta device;
        private readonly TextBox tb_Id = new TextBox { Name = "tb_Id" };
        private readonly ComboBox cb_Type = new ComboBox { Name = "cb_Type", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox tb_Ip = new TextBox { Name = "tb_Ip" };
        private readonly TextBox tb_Port = new TextBox { Name = "tb_Port" };
        private readonly TextBox tb_BindPort = new TextBox { Name = "tb_BindPort" };
        private readonly TextBox tb_plateNumTop = new TextBox { Name = "tb_plateNumTop" };
        private readonly TextBox tb_SendTop = new TextBox { Name = "tb_SendTop" };
        private readonly TextBox tb_ReciveTop = new TextBox { Name = "tb_ReciveTop" };

        public FormDevice(DeviceMeta device)
        {
            this.device = device;
            Text = device == null ? "添加设备" : "修改设备";
            FormFields.Add(this, "设备编号", tb_Id, 0);
            FormFields.Add(this, "设备类型", cb_Type, 1);
            FormFields.Add(this, "设备IP", tb_Ip, 2);
            FormFields.Add(this, "设备端口", tb_Port, 3);
            FormFields.Add(this, "绑定端口", tb_BindPort, 4);
            FormFields.Add(this, "车牌主题", tb_plateNumTop, 5);
            FormFields.Add(this, "发送主题", tb_SendTop, 6);
            FormFields.Add(this, "接收主题", tb_ReciveTop, 7);
            FormFields.Buttons(this, 8).Click += btn_OK_Click;
            // The type list comes from DeviceAbility.Devices; because it is a drop-down list, only
            // these names can be chosen.
            cb_Type.Items.AddRange(DeviceAbility.Devices.Select(d => (object)d.Name).ToArray());
            if (device != null)
            {
                tb_Id.Text = device.Id;
                // If the stored type is not among the listed names, no item is selected and
                // cb_Type.Text stays empty.
                cb_Type.SelectedItem = device.Type;
                tb_Ip.Text = device.Ip;
                tb_Port.Text = device.Port.ToString();
                tb_BindPort.Text = device.BindPort.ToString();
                tb_plateNumTop.Text = device.plateNumTop;
                tb_SendTop.Text = device.SendTop;
                tb_ReciveTop.Text = device.ReciveTop;
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            try
            {
                // Empty or non-numeric ports make int.Parse throw before anything is stored.
                var meta = new DeviceMeta
                {
                    Id = tb_Id.Text.Trim(),
                    Type = cb_Type.Text,
                    Ip = tb_Ip.Text.Trim(),
                    Port = int.Parse(tb_Port.Text),
                    BindPort = int.Parse(tb_BindPort.Text),
                    plateNumTop = tb_plateNumTop.Text.Trim(),
                    SendTop = tb_SendTop.Text.Trim(),
                    ReciveTop = tb_ReciveTop.Text.Trim()
                };
                // The instance is created before the store is touched, so a failure here leaves
                // the saved list unchanged.
                var instance = DeviceInstance.CreateInstance(meta);
                if (device == null)
                {
                    DeviceStore.Add(meta);
                    DeviceInstance.AddInstance(instance);
                }
                else
                {
                    DeviceStore.Update(device, meta);
                    // Passes the Id as it was before editing, not the possibly edited meta.Id.
                    DeviceInstance.UpdateInstance(device.Id, instance);
                }
                DeviceStore.Save();
                // Setting OK lets a caller of ShowDialog tell a saved edit from a cancel.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
