// Stand-in for the gate camera vendor's SDK binding (CHCNetSDKDllCopy) and the native SDK behind it, which
// drive a device: only the functions and structures that Hardware.TruckNum.HaiKangCamNew uses. Every call
// answers as the SDK does on success, between NET_DVR_Init and NET_DVR_Cleanup (a capture after the cleanup
// fails, as every session has ended); login hands out handles from 0 up; a JPEG capture writes a blank
// placeholder JPEG at the path it is given (System.Drawing takes the path string as it is). The message
// callback that Init registers is kept in MessageCallBack, so that a caller can push a plate event through it
// as the camera does.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;

public static class CHCNetSDKDllCopy
{
    private static int nextUserId = -1;
    private static int nextAlarmHandle = -1;

    /// <summary>The callback registered by NET_DVR_SetDVRMessageCallBack_V30.</summary>
    public static Delegate MessageCallBack { get; private set; }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_DEVICEINFO_V30
    {
        public byte byChanNum;
        public byte byStartChan;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_JPEGPARA
    {
        public ushort wPicSize;
        public ushort wPicQuality;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_SNAPCFG
    {
        public uint dwSize;
        public byte byRelatedDriveWay;
        public byte bySnapTimes;
        public ushort wSnapWaitTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_SETUPALARM_PARAM
    {
        public uint dwSize;
        public byte byLevel;
        public byte byAlarmInfoType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_ALARMER
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sDeviceIP;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_TIME_V30
    {
        public ushort wYear;
        public byte byMonth;
        public byte byDay;
        public byte byHour;
        public byte byMinute;
        public byte bySecond;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_PLATE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sLicense;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_ITS_PICTURE_INFO
    {
        public uint dwDataLen;
        public IntPtr pBuffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_ITS_PLATE_RESULT
    {
        public NET_DVR_TIME_V30 struSnapFirstPicTime;
        public NET_DVR_PLATE_INFO struPlateInfo;
        public uint dwPicNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public NET_ITS_PICTURE_INFO[] struPicInfo;
    }

    private static bool initialised;

    public static bool NET_DVR_Init() => initialised = true;

    public static bool NET_DVR_SetConnectTime(uint waitTime, uint tryTimes) => true;

    public static bool NET_DVR_SetReconnect(uint interval, bool enableRecon) => true;

    public static bool NET_DVR_SetDVRMessageCallBack_V30(Delegate callBack, IntPtr pUser)
    {
        MessageCallBack = callBack;
        return true;
    }

    public static int NET_DVR_Login_V30(string ip, int port, string user, string password, ref NET_DVR_DEVICEINFO_V30 deviceInfo)
    {
        deviceInfo.byChanNum = 1;
        deviceInfo.byStartChan = 1;
        return Interlocked.Increment(ref nextUserId);
    }

    public static uint NET_DVR_GetLastError() => 0;

    public static bool NET_DVR_CaptureJPEGPicture(int userId, int channel, ref NET_DVR_JPEGPARA jpegPara, string fileName)
    {
        if (!initialised) return false;
        using (var picture = new Bitmap(64, 48))
        {
            picture.Save(fileName, ImageFormat.Jpeg);
        }
        return true;
    }

    public static bool NET_DVR_ContinuousShoot(int userId, ref NET_DVR_SNAPCFG snapCfg) => true;

    public static int NET_DVR_SetupAlarmChan_V41(int userId, ref NET_DVR_SETUPALARM_PARAM setupParam) => Interlocked.Increment(ref nextAlarmHandle);

    public static bool NET_DVR_GetDVRConfig(int userId, uint command, int channel, IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned)
    {
        bytesReturned = outBufferSize;
        return true;
    }

    public static bool NET_DVR_CloseAlarmChan_V30(int alarmHandle) => true;

    public static bool NET_DVR_Logout(int userId) => true;

    public static bool NET_DVR_Cleanup()
    {
        initialised = false;
        return true;
    }
}
