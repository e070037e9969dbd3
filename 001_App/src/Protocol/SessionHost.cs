using System;
using System.Threading;
using App.Usb;

namespace App.Protocol
{
    /// <summary>
    /// Runs one session on a thread of its own; the closed handler is called, with the host as
    /// sender, when the session has ended. Dispose stops a session still running.
    /// </summary>
    public class SessionHost : IDisposable
    {
        private FileUploadSession session;
        private Thread thread;
        private EventHandler closed;

        public void SetClosedHandler(EventHandler handler)
        {
            this.closed = handler;
        }

        internal void Run(FileUploadSession session)
        {
            this.session = session;
            this.thread = new Thread(new ThreadStart(this.Work));
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        private void Work()
        {
            this.session.RunSession();
            EventHandler handler = this.closed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (this.thread != null && this.thread != Thread.CurrentThread && this.thread.IsAlive)
                this.session.StopSession();
        }
    }
}
