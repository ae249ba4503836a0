/*
 * Drives one networked camera through the NET_DVR SDK calls, next to other instances that share
 * static maps keyed by camera IP. Start registers the IP, sets up the SDK, then logs in, arms
 * alarms and reads the snapshot configuration before starting two loops. The capture loop saves a
 * snapshot to a fixed file while the per-IP gate in isOverWrite is open, publishes its URL over
 * MQTT and closes the gate. TopPutMsg stores the JSON reply, and the recognition loop reads it,
 * sets the gate from it and, after three readings, publishes the majority plate with a new or
 * reused photo path. The SDK callback separately takes plate-result alarms, saves the first
 * picture and publishes it under the id registered for the sending IP.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using LogHelper;
using Mqtt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CheckComm;
using System.Collections.Concurrent;

namespace Hardware.TruckNum
{
    using static CHCNetSDKDllCopy;

    class HaiKangCamNew : Base
    {
        /// <summary>
        /// Holds the latest raw message from TopPutMsg until the recognition loop swaps it out, so
        /// if two messages arrive between passes, only the later one is read.
        /// </summary>
        private string plateNumstr;
        /// <summary>
        /// Maps camera IP to SDK login handle across all instances. Start stores a placeholder 0
        /// and Login replaces it with the real handle.
        /// </summary>
        private static Dictionary<string, int> loginHandles = new Dictionary<string, int>();
        /// <summary>
        /// Maps device IP to the Id of the instance that first registered that IP. CallBack uses it
        /// to route an alarm to the right topic whichever instance receives it.
        /// </summary>
        private static Dictionary<string, string> deviceIds = new Dictionary<string, string>();
        /// <summary>
        /// Joined directly with the IP and "/plateNum/over.jpg" with no separator added, so any
        /// separator that is needed must already be part of the configured value.
        /// </summary>
        private static readonly string HostUrl = ConfigurationSettings.AppSettings["HostUrl"];
        /// <summary>
        /// Snapshot gate for each IP: true lets the capture loop take a new picture, and false
        /// means a picture was sent and its recognition reply is still awaited.
        /// </summary>
        private static ConcurrentDictionary<string, bool> isOverWrite = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Replaces any unread message with the object's text. A null object leaves the pending
        /// message as it is.
        /// </summary>
        public void TopPutMsg(object obj)
        {
            try
            {
                if (obj != null)
                {
                    plateNumstr = obj.ToString();
                    Log.Write(Id, "海康抓拍和识别区分:" + plateNumstr);

                }
            }
            catch (Exception)
            {

            }
        }
        private CameraType _cameraType;
        #region 属性

        /// <summary>
        /// Runs ImageGet. Both threads are created in the constructor and started by Start.
        /// </summary>
        private Thread captureThread;
        /// <summary>
        /// Runs ImagePut, which reads messages stored by TopPutMsg on other threads.
        /// </summary>
        private Thread recognitionThread;
        /// <summary>
        /// m_lAlarmHandle is indexed by SDK login handle, so a handle of 200 or more is out of
        /// range. Every entry starts at -1, not armed, since 0 is a valid alarm handle.
        /// </summary>
        private int m_lUserID = -1; private int LoginID = 100; private uint iLastErr = 0; private int[] m_lAlarmHandle = Enumerable.Repeat(-1, 200).ToArray();
        /// <summary>
        /// camera holds this instance's connection state and login handle, and Stop reads the
        /// handle from it. client is the MQTT client that both loops and CallBack publish through.
        /// </summary>
        private Result camera; private Mqtt.MqttClit client;
        private Dictionary<string, string> dict = new Dictionary<string, string>();
        PingIp ping; public delegate void MSGCallBack(int lCommand, ref NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser);
        /// <summary>
        /// The static delegate keeps the callback object referenced from managed code while native
        /// code holds a pointer to it. Each Init replaces it with the calling instance's CallBack.
        /// </summary>
        private NET_DVR_SNAPCFG snapCfg; private static MSGCallBack callBackDelegate;
        #endregion
        #region 车牌识别时间类型
        /// <summary>
        /// Both command codes go through the same decoding as NET_ITS_PLATE_RESULT in CallBack.
        /// </summary>
        public const int COMM_ITS_PLATE_RESULT = 0x3050;
        public const int COMM_UPLOAD_PLATE_RESULT = 0x2800;
        #endregion
        /// <summary>
        /// Starts the MQTT client at once, but only creates the threads. Start starts them, so no
        /// loop runs before the IP is registered in the shared maps.
        /// </summary>
        public HaiKangCamNew()
        {
            client = new Mqtt.MqttClit();
            client.ClientStart();
            captureThread = new Thread(ImageGet);
            recognitionThread = new Thread(ImagePut);
        }
        /// <summary>
        /// Steps run in this order: register the IP, Init, then log in only if Init's flag is true,
        /// then the loops. If Init returns null after an exception, reading .Flag throws, the catch
        /// below logs it, and the threads stay unstarted.
        /// </summary>
        public override void Start()
        {
            try
            {
                #region 参数初始化
                _cameraType = CameraType.Gate;
                camera = new Result();
                camera.Car = "";
                // No login yet: -1, since 0 is a valid handle that another camera may hold.
                camera.DeviceID = -1; camera.Flag = false; camera.Message = ""; camera.MonitorCar = false; camera.CameraConnect = false;
                // The IP is added with handle 0 and the snapshot gate open. Login overwrites the
                // handle later. An IP that is already present keeps its current values. The
                // cameras start on pool threads at once, so the shared maps change under a lock.
                lock (loginHandles)
                {
                    if (!loginHandles.ContainsKey(Ip))
                    {
                        loginHandles.Add(Ip, 0);
                        isOverWrite.TryAdd(Ip, true);
                    }
                    if (!deviceIds.ContainsKey(Ip))
                    {
                        deviceIds.Add(Ip, Id);
                    }
                }
                #endregion
                #region
                if (Init().Flag)
                {
                    StartCam();
                }
                #endregion
                // A thread can be started only once, and a second Start call would throw. The
                // state check lets Start run again without touching loops that are already
                // running.
                if (captureThread.ThreadState == ThreadState.Unstarted)   //查看此线程实际状态
                {
                    captureThread.Start(); //启动线程
                }
                if (recognitionThread.ThreadState == ThreadState.Unstarted)   //查看此线程实际状态
                {
                    recognitionThread.Start(); //启动线程
                }
            }
            catch (Exception ex)
            {
                Log.Write(Id, "异常1:" + ex.Message);
            }
        }
        public override void Stop()
        {
            try
            {
                // Only this camera's session ends: cleaning up the SDK would end the other cameras' too.
                CloseSession(camera.DeviceID);
                // If login never succeeded, DeviceID is still -1. Then CloseAlarm's array index
                // throws and is caught inside CloseAlarm, and Logout receives -1.
                ServiceState = false;
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }
        }
        /// <summary>
        /// 设备状态检测
        /// </summary>
        public override void CheckState()
        {
            // Each call makes a new pinger and subscribes the handler, so repeated calls add more
            // pingers for the same IP.
            ping = new PingIp(Ip);
            ping.pingEvent += new PingIp.PingHandle(ping_pingEvent);
        }

        /// <summary>
        /// 通信离线标记
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="flag"></param>
        private void ping_pingEvent(string ip, bool flag)
        {
            // A reachable ping sets all three flags only when the camera is marked offline and the
            // service stopped, so an already online state is left as it is. An unreachable ping
            // clears all three at once.
            if (flag)
            {
                if (!IsOnLine && !ServiceState)
                {
                    camera.CameraConnect = true;
                    IsOnLine = true;
                    ServiceState = true;
                }
            }
            else
            {
                camera.CameraConnect = false;
                IsOnLine = false;
                ServiceState = false;
            }
        }

        #region 接口调用

        /// <summary>
        /// 海康相机登录
        /// </summary>
        private void StartCam()
        {
            try
            {
                // Exceptions from the login and arming chain are logged under this camera's Id and
                // are not rethrown to Start.
                CameraConnect();
            }
            catch (Exception ex)
            {
                Log.Write(Id, "异常2:" + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// 开启服务、注册、布防、登录
        /// </summary>
        /// <returns></returns>
        public void CameraConnect()
        {
            try
            {
                //相机登录--注册
                string user = ConfigurationSettings.AppSettings["CameraUser"]; string pass = ConfigurationSettings.AppSettings["CameraPass"];
                // Login returns null if an exception occurs. Reading res.Flag then throws, and the
                // catch below logs it as 异常3.
                Result res = Login(Ip, Port, user, pass);
                if (res.Flag)
                {
                    ServiceState = true;
                    camera.CameraConnect = true;
                    // The login handle is read from loginHandles, which Login has just filled. Alarm
                    // setup and snapshots use this handle.
                    camera.DeviceID = loginHandles[Ip];
                    // LoginID gets the handle as Login returned it. DeviceID above got the copy
                    // stored in the shared map.
                    LoginID = res.DeviceID;
                    //相机布防 
                    res = SetAlarm(loginHandles[Ip]);
                    // The snapshot configuration is read only after arming succeeds. SetTrigger
                    // later sends that configuration back to the camera.
                    if (res.Flag)
                    {
                        // If the read fails, it is only logged, and snapCfg keeps whatever value
                        // it had before.
                        res = GetSnapCfg();
                    }
                }
                else
                {
                    ServiceState = false;
                    camera.CameraConnect = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Write(Id, "异常3:" + ex.Message);
            }
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        public void ImageGet()
        {
            try
            {
                // The check runs on the thread itself, so it stays true while the loop runs. The
                // loop has no exit of its own and stops only when the thread is torn down.
                while (captureThread.IsAlive)
                {
                    try
                    {
                        if (!System.IO.Directory.Exists("D:\\CamerI\\" + Ip + "\\plateNum"))
                        {
                            System.IO.Directory.CreateDirectory("D:\\CamerI\\" + Ip + "\\plateNum");
                        }
                        // Each capture overwrites the same file, and the published URL always
                        // points at it. The file is reused until the recognition reply reopens the
                        // gate.
                        string path = "D:\\CamerI\\" + Ip + "\\plateNum\\" + "over.jpg";
                        string uripath = HostUrl + Ip + "/plateNum/" + "over.jpg";
                        #region 抓拍照片
                        int lChannel = 1;
                        NET_DVR_JPEGPARA lpJpegPara = new NET_DVR_JPEGPARA(); lpJpegPara.wPicQuality = 0;
                        lpJpegPara.wPicSize = 0xff;
                        // The indexer throws if the IP was never added to the map. The inner catch
                        // logs that and the loop retries after the sleep.
                        if (isOverWrite[Ip])
                        {
                            // Start adds the IP before login, so this check passes even with the
                            // placeholder 0 stored in the map.
                            if (loginHandles.ContainsKey(Ip))
                            {
                                bool flag = NET_DVR_CaptureJPEGPicture(loginHandles[Ip], lChannel, ref lpJpegPara, path);
                                if (flag)
                                {
                                    // The dictionary is reused on every capture. Add throws on a
                                    // duplicate key, so clearing it first is required.
                                    dict.Clear();//海康抓拍，只有一个数据就进行发送
                                    dict.Add("camera", Id);
                                    dict.Add("file", uripath);
                                    string sendMsg = JsonConvert.SerializeObject(dict);
                                    // The payload has the form {"camera":Id,"file":url} and goes
                                    // to SendTop.
                                    client.SendTopic(SendTop, sendMsg);
                                    isOverWrite[Ip] = false;  //记录状态，抓拍图片完成后，接收识别消息后改为true，
                                    Message = "海康抓拍：" + uripath;
                                    Log.Write(Id, "海康抓拍:" + uripath);
                                }
                            }
                        }
                        else
                        {

                            // While the gate is closed, each 500 ms pass adds one. On the fifth
                            // pass, about 2.5 s after the capture, the count resets and the gate
                            // reopens, so the next pass captures again even without a reply.
                            // waitCount is not reset when a reply arrives.
                            waitCount += 1;
                            if (waitCount >= 5)
                            {
                                waitCount = 0;
                                isOverWrite[Ip] = true;   //识别结果未返回时，等待5次后重新抓拍
                            }
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Log.Write(Id, "海康抓拍:" + ex.ToString());
                    }
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                Log.Write("异常5:" + ex.Message);
            }
        }
        /// <summary>
        /// Last plate published, compared with each new majority so that a repeated plate reuses
        /// the earlier photo.
        /// </summary>
        private string oldPlateNumber = string.Empty;
        private string plateNumber = String.Empty;
        /// <summary>
        /// Path of the photo taken for the last new plate, reused when the same plate comes in
        /// again.
        /// </summary>
        private string oldPath = string.Empty;
        private int waitCount = 0;
        /// <summary>
        /// Collects up to three recognition results for this camera before a plate is chosen.
        /// </summary>
        private List<string> readings = new List<string>();
        public void ImagePut()
        {
            try
            {
                while (recognitionThread.IsAlive)
                {
                    try
                    {
                        // Each stored message is taken and cleared at once, so it is handled one time
                        // and a message that arrives meanwhile waits for the next pass.
                        string msg = Interlocked.Exchange(ref plateNumstr, "");
                        if (msg != null && msg != "")
                        {
                            // The message must carry camera, res and overwrite. A missing key
                            // makes ToString throw, and bool.Parse accepts only true or false in
                            // any case. Both failures are logged by the inner catch and the
                            // message is dropped.
                            JObject joResult = (JObject)JsonConvert.DeserializeObject(msg);
                            string queueID = joResult["camera"].ToString();
                            string res = joResult["res"].ToString();
                            bool overwrite = bool.Parse(joResult["overwrite"].ToString());
                            // The gate follows the reply before the camera id is compared, so a
                            // reply carrying another id still sets this IP's gate.
                            isOverWrite[Ip] = overwrite;
                            if (!string.IsNullOrEmpty(res))
                            {
                                #region 根据q获取车牌
                                // Only replies for this instance's Id count toward the three
                                // readings.
                                if (queueID == Id)
                                {
                                    readings.Add(res);
                                    if (readings.Count == 3)
                                    {
                                        // GroupBy keeps groups in order of first appearance, and
                                        // OrderByDescending is stable, so ties go to the earliest
                                        // reading. For example, A1,B2,A1 gives A1 with a count of
                                        // 2, and A1,B2,C3 gives A1.
                                        var majority = readings.GroupBy(n => n).OrderByDescending(g => g.Count()).First();
                                        plateNumber = majority.Key;
                                        if (plateNumber != "")
                                        {
                                            Log.Write("---oldPlateNumber:" + oldPlateNumber + "---plateNumber:" + plateNumber);
                                            // A plate different from the last one gets a fresh
                                            // photo in a dated folder. A repeat only republishes
                                            // the earlier photo's path.
                                            if (oldPlateNumber != plateNumber)
                                            {
                                                //抓拍新照片
                                                string path;
                                                string date = DateTime.Now.ToString("yyyyMMdd");
                                                if (!System.IO.Directory.Exists("D:\\CamerI\\" + Ip + "\\plateNum\\" + date))
                                                {
                                                    System.IO.Directory.CreateDirectory("D:\\CamerI\\" + Ip + "\\plateNum\\" + date);
                                                }
                                                // The "N" format gives 32 hex digits, and the first
                                                // 8 become the file name.
                                                path = "D:\\CamerI\\" + Ip + "\\plateNum\\" + date + "\\" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".jpg";
                                                // oldPath is set before the capture, so even if the
                                                // capture fails, this path is the one a later repeat
                                                // of the plate would publish.
                                                oldPath = path;
                                                int lChannel = 1;
                                                NET_DVR_JPEGPARA lpJpegPara = new NET_DVR_JPEGPARA(); lpJpegPara.wPicQuality = 0;
                                                lpJpegPara.wPicSize = 0xff;
                                                if (loginHandles.ContainsKey(Ip))
                                                {
                                                    bool flag = NET_DVR_CaptureJPEGPicture(loginHandles[Ip], lChannel, ref lpJpegPara, path);
                                                    if (flag)
                                                    {

                                                        // The payload is "path,plate" on plateNumTop.
                                                        client.ClientPublishMqttTopic(plateNumTop, path + "," + majority.Key);
                                                        // The last plate advances only after a successful
                                                        // capture. After a failed capture, the next majority
                                                        // for the same plate counts as new and tries to
                                                        // capture again.
                                                        oldPlateNumber = plateNumber;
                                                        readings.Clear();
                                                        res = "";
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Same plate as last time: no new picture is taken,
                                                // and the previous path is sent with the plate.
                                                client.ClientPublishMqttTopic(plateNumTop, oldPath + "," + majority.Key);
                                                oldPlateNumber = plateNumber;
                                                res = "";
                                            }
                                        }
                                        else
                                        {
                                            isOverWrite[Ip] = true;
                                        }
                                        // Readings are cleared after every decision, so each group
                                        // of three is judged independently. Readings 4 to 6 never
                                        // mix with 1 to 3.
                                        readings.Clear();
                                    }
                                }
                                #endregion
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(Id, "海康抓拍:" + ex.ToString());
                    }
                    // The 100 ms poll is shorter than the capture loop's 500 ms, so a reply is
                    // usually read before the next capture pass.
                    Thread.Sleep(100);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 相机登录
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        public static Result Login(string ip, int port, string user, string pass)
        {
            try
            {
                Result res = new Result();
                NET_DVR_DEVICEINFO_V30 DeviceInfo = new NET_DVR_DEVICEINFO_V30();
                res.DeviceID = NET_DVR_Login_V30(ip, port, user, pass, ref DeviceInfo);
                if (res.DeviceID < 0)
                {
                    res.Message = ip + "登陆失败, 错误代码: " + NET_DVR_GetLastError();
                    LogHelper.Log.Write(ip + res.Message);
                    res.Flag = false;
                    return res;
                }
                // Takes the same lock as Start, because other instances can write the shared map
                // at the same time.
                lock (loginHandles)
                {
                    if (loginHandles.ContainsKey(ip))
                    {
                        loginHandles[ip] = res.DeviceID;
                    }
                    else
                    {
                        loginHandles.Add(ip, res.DeviceID);
                    }
                }
                LogHelper.Log.Write(ip + "登录成功");
                res.Flag = true;
                return res;
            }
            catch (Exception)
            {
                LogHelper.Log.Write(ip + "设备登录异常");
                return null;
            }
        }
        /// <summary>
        /// 相机初始化
        /// </summary>
        /// <returns></returns>
        public Result Init()
        {
            try
            {
                Result res = new Result();
                // The returned flag reflects only NET_DVR_Init. The connect, reconnect and
                // callback calls below do not affect it.
                res.Flag = NET_DVR_Init();
                NET_DVR_SetConnectTime(3000, 1);
                NET_DVR_SetReconnect(10000, true);
                // The static field is cleared first, so the null check always passes. Every Init
                // therefore registers this instance's CallBack again.
                callBackDelegate = null;
                if (callBackDelegate == null)
                {
                    callBackDelegate = new MSGCallBack(CallBack);
                    NET_DVR_SetDVRMessageCallBack_V30(callBackDelegate, System.IntPtr.Zero);
                }
                LogHelper.Log.Write(Ip + "海康初始化成功");
                return res;
            }
            catch (Exception)
            {
                LogHelper.Log.Write(Ip + "初始化失败");
                return null;
            }
        }

        /// <summary>
        /// 海康触发
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public Result SetTrigger(int deviceID)
        {
            try
            {
                Result res = new Result();
                // This sends the snapshot configuration read in GetSnapCfg. Before that
                // read the structure is still its default value.
                res.Flag = NET_DVR_ContinuousShoot(deviceID, ref snapCfg);
                if (!res.Flag)
                {
                    // The SDK error number goes into the message and the log. The method returns
                    // null only if an exception is thrown.
                    iLastErr = NET_DVR_GetLastError();
                    res.Message = "模拟触发，错误号：" + iLastErr;
                    LogHelper.Log.Write(res.Message);
                    res.Flag = false;
                }
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 回调函数
        /// </summary>
        /// <param name="lCommand"></param>
        /// <param name="pAlarmer"></param>
        /// <param name="pAlarmInfo"></param>
        /// <param name="dwBufLen"></param>
        /// <param name="pUser"></param>
        private void CallBack(int lCommand, ref NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            try
            {
                //判断是否为车牌识别信息
                if (lCommand == COMM_ITS_PLATE_RESULT || lCommand == COMM_UPLOAD_PLATE_RESULT)
                {
                    // Copies the native result structure into managed memory. The structure layout
                    // depends on the command codes checked above.
                    NET_ITS_PLATE_RESULT struITSPlateResultInfo = (NET_ITS_PLATE_RESULT)Marshal.PtrToStructure(pAlarmInfo, typeof(NET_ITS_PLATE_RESULT));
                    List<Image> imageList = new List<Image>();//备用，从车牌列表当中获取图片
                    // Each picture with data is copied out of the SDK buffer into a managed array,
                    // then decoded. Entries with zero length are skipped, so the list can be
                    // shorter than dwPicNum.
                    for (int i = 0; i < struITSPlateResultInfo.dwPicNum; i++)
                    {
                        if (struITSPlateResultInfo.struPicInfo[i].dwDataLen == 0)
                        {
                            //图片长度为0，表示没有图片
                        }
                        else
                        {
                            int length = (int)struITSPlateResultInfo.struPicInfo[i].dwDataLen;
                            byte[] bmpData = new byte[length];
                            Marshal.Copy(struITSPlateResultInfo.struPicInfo[i].pBuffer, bmpData, 0, length);
                            MemoryStream ms = new MemoryStream(bmpData);
                            Image picture = Image.FromStream(ms);
                            //图片加入列表
                            imageList.Add(picture);
                        }
                    }
                    string deviceIp = pAlarmer.sDeviceIP;           //设备IP
                    // Builds a yyyy-MM-dd HH:mm:ss text from the capture time, with each part
                    // zero-padded to a fixed width.
                    string captureTime = string.Format("{0:D4}", struITSPlateResultInfo.struSnapFirstPicTime.wYear) + "-"
                             + string.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.byMonth) + "-"
                             + string.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.byDay) + " "
                             + string.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.byHour) + ":"
                             + string.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.byMinute) + ":"
                             + string.Format("{0:D2}", struITSPlateResultInfo.struSnapFirstPicTime.bySecond);
                    // Values that are not a valid date, such as month 0, make Parse throw. The
                    // outer catch then logs 异常8, and nothing is saved or sent.
                    DateTime dt = DateTime.Parse(captureTime);
                    string str = "车牌：" + struITSPlateResultInfo.struPlateInfo.sLicense + "   "+ "IP:" + deviceIp +  "   " + "日期：" + captureTime + "   " + dt.ToString();
                    LogHelper.Log.Write("抓拍信息:" + str);
                    #region 保存图片
                    try
                    {
                        // The folder name comes from the local clock, not from the capture time in
                        // the alarm.
                        string foldname = System.DateTime.Now.Year.ToString("D4") + System.DateTime.Now.Month.ToString("D2") + System.DateTime.Now.Day.ToString("D2");
                        LogHelper.Log.Write("连接海康回调函数:CallBack");
                        if (!System.IO.Directory.Exists("D:\\CamerI\\" + deviceIp + "\\" + foldname))
                        {
                            System.IO.Directory.CreateDirectory("D:\\CamerI\\" + deviceIp + "\\" + foldname);
                        }
                        string path = "D:\\CamerI\\" + deviceIp + "\\" + foldname + "\\" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".jpg";

                        // If no picture had data, indexing the empty list throws. The inner catch
                        // logs 异常4 and nothing is published.
                        Image image = imageList[0];
                        image.Save(path);
                        // Drops the first character and strips NUL padding. For example,
                        // "XAB123\0\0" becomes "AB123".
                        string license = struITSPlateResultInfo.struPlateInfo.sLicense.Substring(1).Replace("\0", "");
                        LogHelper.Log.Write("连接海康车牌TruckNum:" + license);
                        // The event goes out under the id that belongs to its device IP; this
                        // instance keeps its own Id. An IP that was never started throws here and
                        // the event is only logged.
                        string id = deviceIds[deviceIp].Trim();
                        // The topic is the routed id followed by "Get", and the payload is
                        // "path,license".
                        client.SendTopic(id + "Get", path + "," + license);
                        LogHelper.Log.Write("发送数据:" + id + "Get" + path + "," + license);
                        Message = "海康车牌：" + path + "," + license;
                        Log.Write(id, "海康车牌:" + path + "," + license);
                        // The sleep runs on the thread that called the callback, so control
                        // returns to the SDK 200 ms later.
                        Thread.Sleep(200);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log.Write("异常4:" + ex.Message);
                    }
                    #endregion
                    // The decoded images are disposed whether saving and publishing succeeded or
                    // failed.
                    imageList.ForEach(picture => picture.Dispose());
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log.Write("异常8:" + ex.Message);
            }
        }

        /// <summary>
        /// 相机布防
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public Result SetAlarm(int deviceID)
        {
            try
            {
                Result res = new Result();
                NET_DVR_SETUPALARM_PARAM struAlarmParam = new NET_DVR_SETUPALARM_PARAM();
                struAlarmParam.dwSize = (uint)Marshal.SizeOf(struAlarmParam);
                struAlarmParam.byLevel = 1; //0- 二级布防 1-一级布防 布防优先级
                struAlarmParam.byAlarmInfoType = 1;//智能交通设备有效，新报警信息类型 0- 老报警
                // A negative return means arming failed, and the SDK's last error number is added
                // to the message.
                m_lAlarmHandle[loginHandles[Ip]] = NET_DVR_SetupAlarmChan_V41(deviceID, ref struAlarmParam);
                if (m_lAlarmHandle[loginHandles[Ip]] < 0)
                {
                    iLastErr = NET_DVR_GetLastError();
                    res.Message = Ip + "布防失败，错误号：" + iLastErr;
                    res.Flag = false;
                }
                else
                {
                    res.Message = Ip + "布防成功";
                    res.Flag = true;
                }
                return res;
            }
            catch (Exception)
            {
                LogHelper.Log.Write(deviceID + "报警异常");
                return null;
            }
        }
        /// <summary>
        /// 获取相机设置参数信息
        /// </summary>
        /// <returns></returns>
        public Result GetSnapCfg()
        {
            try
            {
                Result res = new Result();
                uint dwSize = (uint)Marshal.SizeOf(snapCfg);
                IntPtr ptrSnapCfg = Marshal.AllocHGlobal((Int32)dwSize);
                Marshal.StructureToPtr(snapCfg, ptrSnapCfg, false);
                uint dwReturned = 0;
                int lChannel = 1;
                if (!NET_DVR_GetDVRConfig(loginHandles[Ip], 1082, lChannel, ptrSnapCfg, dwSize, ref dwReturned))
                {
                    iLastErr = NET_DVR_GetLastError();
                    res.Message = Ip + "摄像头获取配置信息失败" + iLastErr;
                    LogHelper.Log.Write(res.Message);
                    res.Flag = false;
                }
                else
                {
                    snapCfg = (NET_DVR_SNAPCFG)Marshal.PtrToStructure(ptrSnapCfg, typeof(NET_DVR_SNAPCFG));
                    res.Message = Ip + "获取参数GetNet_DVR_SNAPCFG成功";
                    LogHelper.Log.Write(res.Message);
                    res.Flag = true;
                }
                // The buffer is freed on both the success and the failure path before returning.
                Marshal.FreeHGlobal(ptrSnapCfg);
                return res;
            }
            catch (Exception)
            {
                LogHelper.Log.Write("获取参数异常！");
                return null;
            }
        }

        /// <summary>
        /// 相机撤防
        /// </summary>
        /// <param name="sxtID"></param>
        /// <returns></returns>
        public Result CloseAlarm(int sxtID)
        {
            try
            {
                Result res = new Result();
                m_lUserID = sxtID;
                if (m_lAlarmHandle[m_lUserID] >= 0)
                {
                    if (NET_DVR_CloseAlarmChan_V30(m_lAlarmHandle[m_lUserID]) == false)
                    {
                        iLastErr = NET_DVR_GetLastError();
                        res.Message = "撤防失败，错误号：" + iLastErr;
                        LogHelper.Log.Write(res.Message);
                    }
                    else
                    {
                        res.Message = "未布防";
                        LogHelper.Log.Write(res.Message);
                        m_lAlarmHandle[m_lUserID] = -1;
                    }
                }
                else
                {
                    res.Message = "未布防";
                    LogHelper.Log.Write(res.Message);
                }
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 相机注销/退出
        /// </summary>
        /// <param name="sxtID"></param>
        /// <returns></returns>
        public Result Logout(int sxtID)
        {
            // Only the SDK's result is recorded. No other part of the Result is set.
            Result res = new Result();
            res.Flag = NET_DVR_Logout(sxtID);
            return res;
        }

        /// <summary>
        /// 释放SDK资源
        /// </summary>
        /// <returns></returns>
        public Result CleanUp()
        {
            // Releases the SDK for the whole process, so every instance is affected.
            Result res = new Result();
            res.Flag = NET_DVR_Cleanup();
            return res;
        }

        /// <summary>
        /// Disarms and then logs out. Both results are ignored and any exception is swallowed.
        /// </summary>
        public void CloseSession(int ids)
        {
            try
            {
                CloseAlarm(ids);
                Logout(ids);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 退出相机，结束进程
        /// </summary>
        /// <returns></returns>
        public Result Exit(int ids)
        {
            try
            {
                Result res = new Result();
                CloseAlarm(ids);
                Logout(ids);
                res.Flag = CleanUp().Flag;
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
