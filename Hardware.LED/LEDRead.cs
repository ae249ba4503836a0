/*
 * Plays text as voice on a networked LED device. TopPutMsg passes each message straight to
 * SendReadStr, which calls QYLED_DLL.PlayVoice_Net with the device Ip. When the call returns 0 it
 * sets Message and logs success; any other result is reported as failure. CheckState hooks ping
 * results that set IsOnLine and ServiceState, but sending does not check them.
 */
using System;
using CheckComm;
using LogHelper;

using System.Threading.Tasks;


namespace Hardware.LED
{
    internal class LEDRead : Base
    {
        private PingIp ping;

        public void TopPutMsg(object obj)
        {
            SendReadStr(obj.ToString());
        }

        public async void SendReadStr(string Content)
        {           
            int result = QYLED_DLL.PlayVoice_Net(Content, Ip, "00", 1, 2);
            if (result == 0)
            {
                this.Message = "语音下发成功：" + Content;
                Log.Write(Id, "语音下发成功：" + Content + "," + result, "");
            }
            else
            {
                this.Message = "语音下发失败：" + Content;
                Log.Write(Id, "语音下发失败：" + Content + "," + result, "");
            }
            // The caller regains control at this await, so the 500 ms delay does not space out
            // consecutive sends.
            await Task.Delay(500);
        }

        public override void CheckState()
        {
            this.ping = new PingIp(this.Ip);
            this.ping.pingEvent += new PingIp.PingHandle(ping_pingEvent);
        }

        private void ping_pingEvent(string ip, bool flag)
        {
            //如果ping状态为通，检测设备状态
            if (flag)
            {
                if (!this.IsOnLine && !this.ServiceState)
                {
                    this.IsOnLine = true;
                    this.ServiceState = true;
                }
            }
            else
            {
                this.IsOnLine = false;
                this.ServiceState = false;
            }
        }
    }
}
