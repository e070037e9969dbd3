using System.Threading;

namespace App.Usb
{
    /// <summary>
    /// Runs Run on a thread of its own from Start until Stop sets stopRequested; Stop then calls
    /// Reset to release what the subclass holds.
    /// </summary>
    public abstract class ReaderBase
    {
        protected bool stopRequested;
        private Thread thread;

        protected virtual void Run()
        {
        }

        protected virtual void Reset()
        {
        }

        public bool Start()
        {
            this.stopRequested = false;
            this.thread = new Thread(new ThreadStart(this.Run));
            this.thread.IsBackground = true;
            this.thread.Start();
            return this.thread.IsAlive;
        }

        /// <summary>
        /// Waits up to 1 s for Run to see the flag, unless called from Run's own thread.
        /// </summary>
        public void Stop()
        {
            this.stopRequested = true;
            if (this.thread != null && this.thread != Thread.CurrentThread)
            {
                this.thread.Join(1000);
            }
            this.Reset();
        }
    }
}
