/*
 * A mutable result record for a device: a flag, a device ID, a message, a car string and three
 * status booleans, each exposed through a plain get/set property with no validation.
 */
namespace Hardware.TruckNum
{
    public class Result
    {
        /// <summary>
        /// Flag reads false until a caller sets it.
        /// </summary>
        bool flag = false;
        int deviceID;
        /// <summary>
        /// Starts as an empty string, so Message is never null until a caller assigns null, unlike
        /// Car, which starts null.
        /// </summary>
        private string message = "";
        string _car;
        bool _monitorCar;
        bool _carImage;
        bool _cameraConnect;

        public string Car
        {
            get { return _car; }
            set { _car = value; }
        }

        public bool MonitorCar
        {
            get { return _monitorCar; }
            set { _monitorCar = value; }
        }

        public bool CarImage
        {
            get { return _carImage; }
            set { _carImage = value; }
        }

        public bool CameraConnect
        {
            get { return _cameraConnect; }
            set { _cameraConnect = value; }
        }

        public int DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }

        public bool Flag
        {
            get { return flag; }
            set { flag = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
