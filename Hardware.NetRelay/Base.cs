/*
 * Device subclass whose Start, Stop, CheckState and sendData bodies are all empty; NetWorkRelayPut
 * builds on it and supplies behavior.
 */
using CheckComm;
using Communicatn.TCP;
using LogHelper;

namespace Hardware.NetRelay
{
    /// <summary>
    /// 继电器server的基类
    /// </summary>
    public class Base : Device
    {
        public override void Start()
        {

        }

        public void sendData()
        {

        }

        public override void Stop()
        {

        }

        public override void CheckState()
        {
        }
    }
}
