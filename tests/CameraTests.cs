/*
 * Tests the HaiKangCamNew device against the shared broker. It checks the snapshot requests the
 * camera publishes on "<id>Send" and the plate replies on "<id>Put", which a host MqttClit routes
 * back so that a majority result comes out on "<id>Plate". It also checks a plate event pushed
 * through the SDK's message callback, which is saved as a picture and published on "<id>Get", and
 * a reply addressed to another camera. Each line read is "topic path,plate", split by Split.
 * Dispose aborts the camera threads so they do not outlive the test.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Mqtt;
using Xunit;

namespace Tests
{
    [Collection("broker")]
    public class CameraTests : IDisposable
    {
        private readonly Broker broker;
        private Hardware.Device camera;
        private Hardware.Device other;

        public CameraTests(Broker broker)
        {
            this.broker = broker;
            // Done in the constructor so that each test, run one at a time, starts with the
            // program's MQTT settings pointed at the shared broker's port before a device is
            // created.
            MqttTests.UseBroker(broker.Port);
        }

        /// <summary>
        /// Drops the topic and the space that mosquitto_sub -v puts before the payload, then splits
        /// at commas; "CAM1Plate D:\...\a.jpg,A11111" gives [path, "A11111"].
        /// </summary>
        private static string[] Split(string line) => line.Substring(line.IndexOf(' ') + 1).Split(',');

        /// <summary>
        /// Nothing in the camera ends its two loops; they would go on writing D:\CamerI\... relative to the test
        /// host's working directory after the run, which the host sets back to the project folder.
        /// </summary>
        public void Dispose()
        {
            // Every instance field of type Thread in HaiKangCamNew is found by reflection and
            // aborted, for both cameras; a test that created only one leaves the other null, and
            // the null check skips it.
            foreach (var cam in new[] { camera, other })
                foreach (var field in typeof(Hardware.TruckNum.Base).Assembly.GetType("Hardware.TruckNum.HaiKangCamNew").GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                    if (cam != null && field.FieldType == typeof(Thread)) ((Thread)field.GetValue(cam)).Abort();
        }

        [Fact]
        public void SnapshotsGoOutAndMajorityPlatesComeBack()
        {
            // Subscribed before Start so that the first two snapshot requests are caught.
            var snaps = broker.Sub("CAM1Send", 2);
            camera = Host.Create("HaiKangCamNew", "CAM1", 8000, ip: "127.0.0.8");
            var clock = Stopwatch.StartNew();
            camera.Start();
            Assert.True(camera.ServiceState);
            var sent = Broker.Lines(snaps).Split('\n');
            Assert.Equal("CAM1Send {\"camera\":\"CAM1\",\"file\":\"http://127.0.0.1:8080/127.0.0.8/plateNum/over.jpg\"}", sent[0]);
            Assert.Equal(sent[0], sent[1]);
            // The clock covers the span from Start until the second request arrived, so over 2000
            // ms shows the requests are spaced out rather than sent back to back.
            Assert.True(clock.ElapsedMilliseconds > 2000);

            // The host's client routes replies on the camera's receive topic to its TopPutMsg.
            var host = new MqttClit();
            // The sleeps let the host client connect and then let its subscription reach the
            // broker before any reply is published.
            host.ClientStart();
            Thread.Sleep(1000);
            host.ClientSubscribeTopic("CAM1Put");
            Thread.Sleep(500);
            // Subscribes for one plate line, publishes each reply 400 ms apart and returns that
            // single line; for A11111, A11111, B22222, the two A11111 replies carry the result.
            string Round(params string[] plates)
            {
                var plate = broker.Sub("CAM1Plate", 1);
                foreach (var p in plates)
                {
                    broker.Pub("CAM1Put", "{\"camera\":\"CAM1\",\"res\":\"" + p + "\",\"overwrite\":true}");
                    Thread.Sleep(400);
                }
                return Broker.Lines(plate);
            }
            var first = Split(Round("A11111", "A11111", "B22222"));
            Assert.Equal("A11111", first[1]);
            // The saved picture sits under the camera IP's plateNum folder for today's date, and
            // reading it back as a Bitmap proves it is a real JPEG.
            Assert.Contains("D:\\CamerI\\127.0.0.8\\plateNum\\" + DateTime.Now.ToString("yyyyMMdd") + "\\", first[0]);
            using (var picture = new Bitmap(first[0])) Assert.Equal(ImageFormat.Jpeg, picture.RawFormat);
            // C33333, A11111, A11111 gives A11111 again, and the line equals the first one
            // exactly, path included, so a repeated majority plate reuses the same picture.
            Assert.Equal(first, Split(Round("C33333", "A11111", "A11111")));
            // B22222, C33333, C33333 gives C33333 and, unlike the repeat, a new picture path.
            var third = Split(Round("B22222", "C33333", "C33333"));
            Assert.Equal("C33333", third[1]);
            Assert.NotEqual(first[0], third[0]);

            // After the host unsubscribes, nothing routes CAM1Put replies, so three D44444 replies
            // produce no plate line; mosquitto_sub still running after 2 s shows it, and it is
            // killed rather than left to its 20 s timeout.
            host.ClientUnSubscribeTopic("CAM1Put");
            Thread.Sleep(500);
            var none = broker.Sub("CAM1Plate", 1);
            foreach (var p in new[] { "D44444", "D44444", "D44444" }) broker.Pub("CAM1Put", "{\"camera\":\"CAM1\",\"res\":\"" + p + "\",\"overwrite\":true}");
            Assert.False(none.WaitForExit(2000));
            none.Kill();
            // The stop Task is awaited so the client is down before the camera stops.
            host.ClientStop().Wait();
            camera.Stop();
            Assert.False(camera.ServiceState);
        }

        [Fact]
        public void PlateEventFromTheCameraIsSavedAndPublished()
        {
            camera = Host.Create("HaiKangCamNew", "CAM2", 8000, ip: "127.0.0.9");
            camera.Start();
            // The camera started last holds the SDK's one message callback.
            other = Host.Create("HaiKangCamNew", "CAM3", 8000, ip: "127.0.0.10");
            other.Start();
            // Subscribed before the callback runs, so the single CAM2Get line is caught.
            var got = broker.Sub("CAM2Get", 1);
            byte[] jpeg;
            // A 32×16 JPEG built in memory stands as the snapshot picture, so the saved file can
            // be recognised by its width.
            using (var ms = new MemoryStream())
            using (var picture = new Bitmap(32, 16))
            {
                picture.Save(ms, ImageFormat.Jpeg);
                jpeg = ms.ToArray();
            }
            // The picture info carries only a pointer and a length, so the bytes are copied to
            // unmanaged memory that pBuffer points at.
            var buffer = Marshal.AllocHGlobal(jpeg.Length);
            Marshal.Copy(jpeg, 0, buffer, jpeg.Length);
            var result = new CHCNetSDKDllCopy.NET_ITS_PLATE_RESULT
            {
                struSnapFirstPicTime = new CHCNetSDKDllCopy.NET_DVR_TIME_V30 { wYear = 2026, byMonth = 12, byDay = 14, byHour = 9, byMinute = 30, bySecond = 5 },
                struPlateInfo = new CHCNetSDKDllCopy.NET_DVR_PLATE_INFO { sLicense = "蓝A12345" },
                dwPicNum = 1,
                struPicInfo = new CHCNetSDKDllCopy.NET_ITS_PICTURE_INFO[6]
            };
            result.struPicInfo[0] = new CHCNetSDKDllCopy.NET_ITS_PICTURE_INFO { dwDataLen = (uint)jpeg.Length, pBuffer = buffer };
            var info = Marshal.AllocHGlobal(Marshal.SizeOf(result));
            Marshal.StructureToPtr(result, info, false);
            var alarmer = new CHCNetSDKDllCopy.NET_DVR_ALARMER { sDeviceIP = "127.0.0.9" };
            CHCNetSDKDllCopy.MessageCallBack.DynamicInvoke(0x3050, alarmer, info, (uint)Marshal.SizeOf(result), IntPtr.Zero);
            var published = Split(Broker.Lines(got));
            // The license "蓝A12345" comes out as "A12345": the leading colour character is
            // dropped.
            Assert.Equal("A12345", published[1]);
            // The folder uses the run's date from DateTime.Now, not the snapshot time set in the
            // struct.
            Assert.StartsWith("D:\\CamerI\\127.0.0.9\\" + DateTime.Now.ToString("yyyyMMdd") + "\\", published[0]);
            // A width of 32 shows that the bytes behind pBuffer were written out as the picture.
            using (var picture = new Bitmap(published[0])) Assert.Equal(32, picture.Width);
            Assert.Equal("CAM3", other.Id);

            camera.Stop();
            Assert.False(camera.ServiceState);
            // Stopping one camera leaves the other's session: its snapshots go on.
            var snaps = broker.Sub("CAM3Send", 1);
            Assert.Contains("127.0.0.10/plateNum/over.jpg", Broker.Lines(snaps));
            // CheckState after Stop is expected to bring CAM2 back both online and serving; the
            // wait polls until both flags are true.
            camera.CheckState();
            Host.WaitFor(() => camera.IsOnLine && camera.ServiceState);
        }

        [Fact]
        public void AReplyForAnotherCameraIsReadOnce()
        {
            camera = Host.Create("HaiKangCamNew", "CAM4", 8000, ip: "127.0.0.11");
            camera.Start();
            // The reply names CAM9 rather than CAM4, with overwrite false, so no plate should
            // result for this camera.
            Host.Put(camera, "{\"camera\":\"CAM9\",\"res\":\"A11111\",\"overwrite\":false}");
            Thread.Sleep(500);
            // The reply closed the gate once; the wait for a reply opens it again and snapshots go on.
            var snaps = broker.Sub("CAM4Send", 1);
            Assert.Contains("127.0.0.11/plateNum/over.jpg", Broker.Lines(snaps));
        }
    }
}
