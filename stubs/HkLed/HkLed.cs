// Stand-in for the vendor SDK of the LED board driven by HKangLed (a native library that drives the device):
// only the calls HKangLed makes. Each answers as the SDK does on success and writes one line of what reached
// it to the console.
using System;

public static class HkLed
{
    private static int next;

    public static int StartSend()
    {
        var id = ++next;
        Console.WriteLine($"HkLed.StartSend -> {id}");
        return id;
    }

    public static int SetTransMode(int ledId, int transMode, int ledType, int colorType, int greyLevel)
    {
        Console.WriteLine($"HkLed.SetTransMode {ledId} {transMode} {ledType} {colorType} {greyLevel}");
        return 0;
    }

    public static int SetNetworkPara(int ledId, int screenNo, string ip)
    {
        Console.WriteLine($"HkLed.SetNetworkPara {ledId} {screenNo} {ip}");
        return 0;
    }

    public static int AddControl(int ledId, int screenNo, int dbColor)
    {
        Console.WriteLine($"HkLed.AddControl {ledId} {screenNo} {dbColor}");
        return 0;
    }

    public static int AddProgram(int ledId, int programNo, int playTime)
    {
        Console.WriteLine($"HkLed.AddProgram {ledId} {programNo} {playTime}");
        return 0;
    }

    public static int AddNeiMaTxtArea1(int ledId, int programNo, int areaNo, int left, int top, int width, int height, string text, int fontSize, int fontColor, int showStyle, int speed, int stayTime, int alignment, int vertical)
    {
        Console.WriteLine($"HkLed.AddNeiMaTxtArea1 {ledId} area {left},{top} {width}x{height}: {text}");
        return 0;
    }

    public static int SendControl(int ledId, int sendType, IntPtr hwnd)
    {
        Console.WriteLine($"HkLed.SendControl {ledId} {sendType}");
        return 0;
    }
}
