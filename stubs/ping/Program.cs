// Stand-in for Windows' ping.exe, which ServiceManager's 查看设备网络状态 starts with a device's address: it runs
// the system's ping on that address four times and passes on its output and exit code.
using System.Diagnostics;

static class Program
{
    static int Main(string[] args)
    {
        var ping = Process.Start(new ProcessStartInfo("ping", "-c 4 " + string.Join(" ", args)) { UseShellExecute = false });
        ping.WaitForExit();
        return ping.ExitCode;
    }
}
