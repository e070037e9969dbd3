/*
 * Loads and saves data from a file path or a stream, each call returning a bool, and gets or sets
 * a footer.
 */
using System.IO;

using App.Usb;
using App.Messages;

namespace App.Protocol
{
    public interface IDataSource
    {
        DownloadFile GetFooter();
        void SetFooter(DownloadFile value);
        bool LoadFile(string config);
        bool Load(Stream stream);
        bool SaveFile(string filenameOutput);
        bool Save(Stream streamOutput);
    }
}
