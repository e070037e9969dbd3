using App.Remote;

namespace App.Monitoring
{
    /// <summary>
    /// The ActiveGuard download interface: the files of the ActiveGuard devices, as
    /// FileTransferHandler takes them.
    /// </summary>
    public class ActiveGuardLink : FileTransferHandler
    {
        public ActiveGuardLink() : base(DeviceKind.ActiveGuard)
        {
        }
    }
}
