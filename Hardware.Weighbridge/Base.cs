/*
 * Base class for weighbridges that read weights over UDP: Start opens a UDP client manager keyed
 * by the device Id on BindPort and routes its datagrams to manager_UDPMessageReceived, which
 * subclasses override to parse frames, and Stop closes it. Both log exceptions instead of
 * throwing.
 */
using System;

namespace Hardware.Weighbridge
{
    abstract class Base:Device
    {
        public Base()
            : base()
        {
            Weight = 0;
            // Starts as a do-nothing callback rather than null.
            DataCallback = (data) =>
            {

            };
        }

        public double Weight;

        public override void Start()
        {
            try
            {
                var manager = new Communicatn.UDP.UDPClientManager(Id);
                manager.Start(BindPort);
                manager.UDPMessageReceived += manager_UDPMessageReceived;
                ServiceState = true;
                IsOnLine = true;
            }
            catch (Exception ex)
            {
                LogHelper.Log.Write(ex.Message);
            }
        }

        public override void Stop()
        {
            try
            {
                // Builds a new manager with the same Id as Start, rather than holding a reference
                // to the one Start made.
                var manager = new Communicatn.UDP.UDPClientManager(Id);
                manager.Stop();
                ServiceState = false;
                IsOnLine = false;
            }
            catch(Exception ex)
            {
                LogHelper.Log.Write(ex.Message);
            }
        }

        protected virtual void manager_UDPMessageReceived(string csID, Communicatn.UDP.UDPMessageReceivedEventArgs args)
        {
        }
    }
}
