using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using App.Hardware;
using App.Protocol;
using App.Remote;
using App.Usb;

namespace App.Settings
{
    /// <summary>
    /// A reader's memory image: the marker word, the header (DeviceHeader) and index (FileIndex),
    /// then at the header's offsets the circuit entries (PackedHeader), the checkpoint lists (one
    /// byte per checkpoint, at the offset an entry keeps in its checksum), the holidays
    /// (FileItem), the identifiers (MacAddress) and the log (FileExtra); the program
    /// (ArchiveStore) sits at ProgramStart, just below the top of the 32760 bytes. The download
    /// footer (DownloadFile) follows the image in a file.
    /// </summary>
    public class DocumentFile : GuardusData
    {
        public const int ImageSize = 32760;
        public const ushort ImageMarker = 0xAA55;

        /// <summary>
        /// The code an event button stands for, by its position among the event buttons: the
        /// digits 0 to 9, then the commit and clear keys.
        /// </summary>
        public static readonly Register2[] DefaultKinds = { Register2.Digit0, Register2.Digit1, Register2.Digit2, Register2.Digit3,
            Register2.Digit4, Register2.Digit5, Register2.Digit6, Register2.Digit7, Register2.Digit8, Register2.Digit9,
            Register2.Commit, Register2.Clear };

        private BatchHeader header;
        private DeviceHeader layout;
        private FileIndex index;
        private List<MacAddress> records = new List<MacAddress>();
        private List<PackedHeader> entries = new List<PackedHeader>();
        private List<CheckPointLink> links = new List<CheckPointLink>();
        private List<FileItem> items = new List<FileItem>();
        private List<FileExtra> extras = new List<FileExtra>();
        private CProgram trailer = new CProgram();

        public void Reset()
        {
            this.header = new BatchHeader();
            this.layout = new DeviceHeader();
            this.index = new FileIndex();
            this.records.Clear();
            this.entries.Clear();
            this.links.Clear();
            this.items.Clear();
            this.extras.Clear();
            this.trailer = new CProgram();
            this.SetFooter(new DownloadFile());
        }

        public BatchHeader GetHeader() { return this.header; }
        public void SetHeader(BatchHeader value) { this.header = value; }
        public DeviceHeader GetLayout() { return this.layout; }
        public void SetLayout(DeviceHeader value) { this.layout = value; }
        public FileIndex GetIndex() { return this.index; }
        public void SetIndex(FileIndex value) { this.index = value; }
        public CProgram GetTrailer() { return this.trailer; }
        public void SetTrailer(CProgram value) { this.trailer = value; }
        public List<MacAddress> GetRecords() { return this.records; }
        public List<PackedHeader> GetEntries() { return this.entries; }
        public List<CheckPointLink> GetLinks() { return this.links; }
        public List<FileItem> GetItems() { return this.items; }
        public List<FileExtra> GetExtras() { return this.extras; }

        /// <summary>
        /// A circuit begins at the first entry and after each entry that ends one (IsActive).
        /// </summary>
        private bool IsMarked(int position)
        {
            return position == 0 || this.entries[position - 1].IsActive();
        }

        public int CountMarked()
        {
            int count = 0;
            for (int i = 0; i < this.entries.Count; i++)
                if (this.IsMarked(i))
                    count++;
            return count;
        }

        /// <summary>
        /// Entry index of the given circuit, -1 when there are fewer circuits.
        /// </summary>
        public int FindMarkedIndex(int circuit)
        {
            for (int i = 0; i < this.entries.Count; i++)
                if (this.IsMarked(i) && circuit-- == 0)
                    return i;
            return -1;
        }

        /// <summary>
        /// Memory left to the log, and memory the program takes (tables and program section).
        /// </summary>
        public static void ComputeLayout(DeviceHeader layout, List<PackedHeader> entries, CProgram trailer, ref int position, ref int total)
        {
            position = (int)(layout.GetDefaultLimit() - layout.GetDataStart());
            total = (int)layout.GetDataStart() + trailer.GetSize();
        }

        /// <summary>
        /// Over a week: total = checkpoints of all patrol starts, count = patrol starts (a daily
        /// entry counts 7, a weekday one 5, a weekend one 2, a weekly one 1); circuits and links.
        /// </summary>
        public static void ComputeMetrics(DeviceHeader layout, List<PackedHeader> entries, ref int total, ref int count, ref int circuits, ref int linkCount)
        {
            int[] week = { 1, 7, 5, 2 };
            total = count = circuits = 0;
            foreach (PackedHeader entry in entries)
            {
                count += week[entry.GetLevel()];
                total += week[entry.GetLevel()] * entry.GetCategory();
                if (entry.IsActive())
                    circuits++;
            }
            linkCount = layout.GetLinkCount();
        }

        /// <summary>
        /// The entries of a checkpoint list (Unordered, Sequential) keep the list's offset in
        /// their checksum; the offset counts only inside the link area.
        /// </summary>
        private bool HasList(PackedHeader entry)
        {
            return (entry.GetMode() == Channel.Unordered || entry.GetMode() == Channel.Sequential)
                && entry.GetChecksum() >= this.layout.GetAnchorEnd() && entry.GetChecksum() + entry.GetCategory() <= this.layout.GetHolidayStart();
        }

        /// <summary>
        /// Reads the image (false when the stream holds none: too short, or without the marker
        /// word) or writes it; GuardusData adds the footer.
        /// </summary>
        protected override bool Transfer(Stream stream, bool reading)
        {
            byte[] image = new byte[ImageSize];
            if (!reading)
            {
                BitConverter.GetBytes(this.header.GetPos()).CopyTo(image, 0);
                ImageBytes.ToBytes(this.layout).CopyTo(image, 2);
                ImageBytes.ToBytes(this.index).CopyTo(image, 2 + Marshal.SizeOf(typeof(DeviceHeader)));
                for (int i = 0; i < this.entries.Count; i++)
                {
                    ImageBytes.ToBytes(this.entries[i]).CopyTo(image, this.layout.GetAnchorStart() + i * Marshal.SizeOf(typeof(PackedHeader)));
                    if (this.HasList(this.entries[i]))
                    {
                        int position = this.entries[i].GetChecksum();
                        foreach (CheckPointLink link in this.links)
                            if (link.AnchorIndex == i && position < this.entries[i].GetChecksum() + this.entries[i].GetCategory())
                                image[position++] = link.GetIdentifierIndex();
                    }
                }
                for (int i = 0; i < this.items.Count; i++)
                    ImageBytes.ToBytes(this.items[i]).CopyTo(image, this.layout.GetHolidayStart() + i * Marshal.SizeOf(typeof(FileItem)));
                for (int i = 0; i < this.records.Count; i++)
                    ImageBytes.ToBytes(this.records[i]).CopyTo(image, this.layout.GetIdentifierStart() + i * Marshal.SizeOf(typeof(MacAddress)));
                for (int i = 0; i < this.extras.Count; i++)
                    ImageBytes.ToBytes(this.extras[i]).CopyTo(image, this.layout.GetDataStart() + i * Marshal.SizeOf(typeof(FileExtra)));
                MemoryStream program = new MemoryStream();
                if (!this.trailer.Serialize(program, false))
                    return false;
                program.ToArray().CopyTo(image, this.layout.GetProgramStart());
                stream.Write(image, 0, image.Length);
                return true;
            }
            this.Reset();
            if (!BinaryIo.Transfer(ref image, stream, true) || BitConverter.ToUInt16(image, 0) != ImageMarker)
                return false;
            this.header.SetSeconds(ImageSize);
            this.header.SetPos(ImageMarker);
            this.layout = ImageBytes.FromBytes<DeviceHeader>(image, 2);
            this.index = ImageBytes.FromBytes<FileIndex>(image, 2 + Marshal.SizeOf(typeof(DeviceHeader)));
            for (int i = 0; i < this.layout.GetAnchorCount(); i++)
            {
                PackedHeader entry = ImageBytes.FromBytes<PackedHeader>(image, this.layout.GetAnchorStart() + i * Marshal.SizeOf(typeof(PackedHeader)));
                this.entries.Add(entry);
                for (int j = 0; this.HasList(entry) && j < entry.GetCategory(); j++)
                {
                    CheckPointLink link = new CheckPointLink();
                    link.SetAnchorIndex((byte)i);
                    link.SetIdentifierIndex(image[entry.GetChecksum() + j]);
                    this.links.Add(link);
                }
            }
            for (int i = 0; i < this.layout.GetHolidayCount(); i++)
                this.items.Add(ImageBytes.FromBytes<FileItem>(image, this.layout.GetHolidayStart() + i * Marshal.SizeOf(typeof(FileItem))));
            for (int i = 0; i < this.layout.GetIdentifierCount(); i++)
                this.records.Add(ImageBytes.FromBytes<MacAddress>(image, this.layout.GetIdentifierStart() + i * Marshal.SizeOf(typeof(MacAddress))));
            for (uint at = this.layout.GetDataStart(); at + Marshal.SizeOf(typeof(FileExtra)) <= this.index.GetDataStart(); at += (uint)Marshal.SizeOf(typeof(FileExtra)))
                this.extras.Add(ImageBytes.FromBytes<FileExtra>(image, at));
            return this.trailer.Serialize(new MemoryStream(image, (int)this.layout.GetProgramStart(), ImageSize - (int)this.layout.GetProgramStart()), true);
        }
    }
}
