using System;
using System.Threading;
using App.Settings;

namespace App
{
    /// <summary>
    /// Start of the comm center without the Windows service host: runs DownloadManager until its
    /// stop event is set (a client's Stop sets it) or a stop request comes (Ctrl+C, or the end of
    /// standard input), then stops it. A second copy is refused: DownloadManager holds the comm
    /// center's mutex, the one Guardian checks.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            DownloadManager service;
            try
            {
                service = new Service();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Environment.Exit(1);
                return;
            }
            if (!service.Start2())
            {
                Environment.Exit(1);
            }
            // The console is set up on its own thread: on a terminal that another program reads too
            // (Guardian's, when it starts Comm), Mono's set-up can wait for the terminal's answer.
            Thread input = new Thread(() =>
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; service.StopEvent.Set(); };
                while (Console.ReadLine() != null) { }
                service.StopEvent.Set();
            });
            input.IsBackground = true;
            input.Start();
            service.StopEvent.WaitOne();
            service.Stop();
            Environment.Exit(0);
        }

        /// <summary>
        /// A client's Stop runs on its connection's thread and sets the stop event first: Main's
        /// Stop waits for it, so Main never exits while the first Stop still closes the listeners
        /// (Mono then hangs in Exit).
        /// </summary>
        class Service : DownloadManager
        {
            private readonly object stopping = new object();

            public override bool Stop()
            {
                lock (this.stopping)
                {
                    return base.Stop();
                }
            }
        }
    }
}
