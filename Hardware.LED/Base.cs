/*
 * Base for LED devices whose Start and Stop only set ServiceState to true or false, with no device
 * work of their own.
 */
using System;

namespace Hardware.LED
{
    internal abstract class Base : Device
    {
        public Base()
            : base()
        {
        }
        public override void Start()
        {
            try
            {
                this.ServiceState = true;
            }
            catch (Exception)
            {
            }
        }
        public override void Stop()
        {
            this.ServiceState = false;
        }
    }
}
