/*
 * Base class for devices that send their data over UDP. Start opens one listener per device Id on
 * BindPort and routes its messages to a virtual handler that subclasses override. Start and Stop
 * set ServiceState and IsOnLine, and log exceptions instead of throwing them.
 */
using System;
namespace Hardware.Scan
{
    /// <summary>
    /// 扫描器,指纹仪,IC卡 基类
    /// </summary>
    abstract class Base : Hardware.Device
    {
        public double Weight;

        public Base()
        {
            Weight = 0.0;
            // A callback that does nothing is installed, so byte data passed to DataCallback is
            // ignored unless a subclass assigns its own.
            base.DataCallback = delegate(byte[] data) 
            { 
            };
        }

        /// <summary>
        /// 串口或者UDP启动
        /// </summary>
        public override void Start()
        {
            try
            {
                // When a listener already exists for this Id, Start does nothing and leaves both
                // flags unchanged.
                if (!Communicatn.UDP.UDPClientManager.ClientExist(base.Id))
                {
                    Communicatn.UDP.UDPClientManager udpManager = new Communicatn.UDP.UDPClientManager(base.Id);
                    udpManager.Start(base.BindPort);
                    udpManager.UDPMessageReceived += new Communicatn.UDP.UDPMessageReceivedEventHandler(manager_UDPMessageReceived);
                    // The flags are set only after binding and subscribing succeed; a failure goes
                    // to the catch and leaves them as they were.
                    base.ServiceState = true;
                    base.IsOnLine = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write(base.Id, ex.Message, "");
            }
        }

        /// <summary>
        /// 串口或者UDP停止
        /// </summary>
        public override void Stop()
        {
            try
            {
                // A manager is built from the device Id and stopped; the flags drop to false only
                // if Stop does not throw.
                Communicatn.UDP.UDPClientManager client = new Communicatn.UDP.UDPClientManager(base.Id);
                client.Stop();
                base.ServiceState = false;
                base.IsOnLine = false;
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write(base.Id, ex.Message, "");
            }
        }

        /// <summary>
        /// 串口或者UDP数据接收函数，接下来需要子类重新此方法
        /// </summary>
        /// <param name="udpID"></param>
        /// <param name="args"></param>
        protected virtual void manager_UDPMessageReceived(string udpID, Communicatn.UDP.UDPMessageReceivedEventArgs args)
        {

        }

    }
}
