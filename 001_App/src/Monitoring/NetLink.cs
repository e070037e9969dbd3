using App.Remote;

namespace App.Monitoring
{
    /// <summary>
    /// The network download interface: the files of the readers on the network, as
    /// FileTransferHandler takes them.
    /// </summary>
    public class NetLink : FileTransferHandler
    {
        public NetLink() : base(DeviceKind.Internet)
        {
        }
    }
}
