/*
 * Reads a QR-code scanner through the UDP base. Each datagram from the configured port is decoded
 * as ASCII, passed to any Action<string> stored in EventTable under "UpCmd" plus the Id, saved in
 * Message and logged. CheckState attaches a ping monitor whose results mark the device offline or
 * restart the listener.
 */
using System;
using System.Text;
namespace Hardware.Scan
{
    public delegate void DataReceive(string redata);

    class EWM : Base
    {
        /// <summary>
        /// ping检查
        /// </summary>
        private CheckComm.PingIp ping;

        /// <summary>
        /// UDP接收数据
        /// </summary>
        /// <param name="args"></param>
        protected override void manager_UDPMessageReceived(string csID, Communicatn.UDP.UDPMessageReceivedEventArgs args)
        {
            try
            {
                if (args.RemotePort == base.Port)
                {
                    // The as cast on the next line gives null when no Action<string> is stored
                    // under that key, and ?. then skips the call.
                    string msg = System.Text.Encoding.ASCII.GetString(args.Data);
                    (EventTable["UpCmd" + base.Id] as Action<string>)?.Invoke(msg);
                    base.Message = "二维码：" + msg;
                    LogHelper.Log.Write(base.Id, "二维码：" + msg, "");
                }
                else
                {
                    LogHelper.Log.Write(base.Id, "二维码,IP或端口错误", "");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write(base.Id, ex.Message, "");
            }
        }

        /// <summary>
        /// 检查ping测通信故障
        /// </summary>
        public override void CheckState()
        {
            ping = new CheckComm.PingIp(Ip);
            ping.pingEvent += new CheckComm.PingIp.PingHandle(ping_pingEvent);
        }

        /// <summary>
        /// ping回复函数
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="flag"></param>
        private void ping_pingEvent(string ip, bool flag)
        {
            if (flag)
            {
                // Flags are restored only when both are false, and the UDP listener starts again.
                if (!base.IsOnLine && !base.ServiceState)
                {
                    Start();
                    // Start sets these flags only when it creates a listener. Setting them here
                    // also covers the case where a listener for this Id still exists and Start
                    // returned without changing anything.
                    base.IsOnLine = true;
                    base.ServiceState = true;
                }
            }
            else
            {
                // A failed ping only clears the flags and does not stop the listener, so the next
                // successful ping finds that listener still registered.
                base.IsOnLine = false;
                base.ServiceState = false;
            }
        }
    }
}
