// Stand-in for the MQTT communication test tool (MQTEST\MQTTClientest.exe) that ServiceManager's 通讯测试
// starts: an outside program that is not part of this source. It only says what it is.
using System.Windows.Forms;

static class Program
{
    static void Main()
    {
        MessageBox.Show("MQTTClientest stand-in: the MQTT communication test tool is not part of this build.", "通讯测试");
    }
}
