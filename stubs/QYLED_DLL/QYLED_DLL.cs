// Stand-in for the vendor SDK of the LED and voice boards (a native library that drives the device): only the
// two calls that Hardware.LED makes. Each answers 0, the SDK's success, and writes one line of what reached it
// to the console.
using System;

public static class QYLED_DLL
{
    public static int PlayVoice_Net(string content, string ip, string card, int times, int volume)
    {
        Console.WriteLine($"QYLED_DLL.PlayVoice_Net {ip} card={card} times={times} volume={volume}: {content}");
        return 0;
    }

    public static int SendCollectionData_Net(string content, string ip, int card, int uid, int color, int mode, int fontSize)
    {
        Console.WriteLine($"QYLED_DLL.SendCollectionData_Net {ip} card={card} uid={uid} color={color} mode={mode} font={fontSize}: {content}");
        return 0;
    }
}
