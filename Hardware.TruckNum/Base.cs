
/*
 * A Device subclass whose Start only writes a fixed log line; Stop and CheckState do nothing.
 */
namespace Hardware.TruckNum
{
   public class Base : Device
    {
        
        public override void Start()
        {
            LogHelper.Log.Write("base执行了");
        }

        public override void Stop()
        {
            
        }

        public override void CheckState()
        {
        }
    }
}
