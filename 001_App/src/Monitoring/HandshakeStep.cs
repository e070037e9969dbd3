using App.Files;

namespace App.Monitoring
{
    /// <summary>
    /// One way of looking for a reader on an interface: the mode to try and its timeout in ms.
    /// </summary>
    public class HandshakeStep
    {
        public Option Mode;
        public int Timeout;

        public HandshakeStep(Option mode, int timeout)
        {
            this.Mode = mode;
            this.Timeout = timeout;
        }
    }
}
