using System;
using System.Net.NetworkInformation;
using System.Threading;

namespace CheckComm
{
    /// <summary>
    /// 网络检测：创建后在后台线程中每隔几秒ping一次地址，并通过pingEvent通知结果
    /// </summary>
    public class PingIp
    {
        public delegate void PingHandle(string ip, bool flag);

        public event PingHandle pingEvent;

        private readonly string ip;

        public PingIp(string ip)
        {
            this.ip = ip;
            new Thread(Run) { IsBackground = true }.Start();
        }

        private void Run()
        {
            var ping = new Ping();
            while (true)
            {
                Thread.Sleep(3000);
                bool flag;
                try
                {
                    flag = ping.Send(ip, 1000).Status == IPStatus.Success;
                }
                catch (Exception)
                {
                    flag = false;
                }
                try
                {
                    pingEvent?.Invoke(ip, flag);
                }
                catch (Exception e)
                {
                    // A handler that fails (a device that answers pings but refuses its port) must not end
                    // the checking thread, nor the program with it.
                    LogHelper.Log.Write("ping " + ip + "：" + e.Message);
                }
            }
        }
    }
}
