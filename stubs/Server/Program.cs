// Backend replacement (stand-in for the app's server): console entry point.
// SERVER_PORT (default 5080) and SERVER_OUTBOX (default ./outbox) configure it. It prints the base
// URL and runs until the process is killed (Ctrl+C / SIGTERM); stdin is not watched.
using System;
using System.Threading;

public static class Program
{
    public static int Main()
    {
        int port = 5080;
        string portText = Environment.GetEnvironmentVariable("SERVER_PORT");
        if (!string.IsNullOrEmpty(portText) && (!int.TryParse(portText, out port) || port < 0 || port > 65535))
        {
            Console.Error.WriteLine("Invalid SERVER_PORT: " + portText);
            return 2;
        }
        string outbox = Environment.GetEnvironmentVariable("SERVER_OUTBOX");
        var backend = new Backend(string.IsNullOrEmpty(outbox) ? null : outbox);
        backend.Start(port);
        Console.WriteLine(backend.BaseUrl);
        Console.Out.Flush();
        var done = new ManualResetEvent(false);
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
        done.WaitOne();
        backend.Stop();
        return 0;
    }
}
