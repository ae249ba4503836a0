/*
 * Public fields holding one camera's IP address, port, user name and password.
 */
namespace Hardware.TruckNum
{
    public class CameraInfo
    {
        public string CameraIP;
        public int CameraPort;
        public string UserName;
        public string PassWord;
    }
}
