/*
 * Loads a batch of packets from a stream or file into this list, reading through one FrameWriter
 * in a fixed order. First comes a data header whose model must be GuardusModel.ThePipe, then a
 * batch header whose GetSeconds value gives the packet count, then that many packets, then a
 * trailer block. Load and LoadFile report failure by returning false rather than throwing.
 * SaveFile and Save always throw.
 */
using System;
using System.Collections.Generic;
using System.IO;

using App.Settings;
using App.Usb;
using App.Protocol;
using App.Hardware;
using App.Resources2;

namespace App.Remote
{
    public class PacketBatch : List<Packet>, IDataSource
    {
        #region IRegistro Members


        public BatchHeader Header()
        {
            return HeaderBlock;
        }

        public void SetHeader(BatchHeader value)
        {
            HeaderBlock = value;
        }

        public DownloadFile GetFooter()
        {
            return this.TrailerBlock;
        }

        public void SetFooter(DownloadFile value)
        {
            this.TrailerBlock = value;
        }


        /// <summary>
        /// Load reads into these existing instances rather than creating new ones.
        /// </summary>
        protected BatchHeader HeaderBlock = new BatchHeader();
        protected DownloadFile TrailerBlock = new DownloadFile();

        #endregion


        #region Metodos
        private Packet ReadPacket(FrameWriter reader)
        {
            Packet packet = new Packet();
            packet.ReadFrom(reader);
            return packet;
        }
        /// <summary>
        /// Clears the list, then reads header.GetSeconds() packets. For example, a count of 3 reads
        /// three packets, each a kind, a time and an 8-byte serial. If a read fails partway, the
        /// packets read so far stay in the list and false is returned.
        /// </summary>
        private bool ReadPackets(BatchHeader header, FrameWriter reader)
        {
            try
            {
                this.Clear();
                for (int index = 0; index < header.GetSeconds(); index++)
                {
                    this.Add(this.ReadPacket(reader));
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }


        #endregion



        #region IDatoCache Members

        public bool LoadFile(string path)
        {
            FileStream fileStreamn = null;
            bool result = false;
            try
            {
                fileStreamn = new FileStream(path, FileMode.Open, FileAccess.Read);
                // Load catches its own errors and returns false, so the catch below mainly covers
                // opening the file.
                result = this.Load(fileStreamn);
                fileStreamn.Close();
            }
            catch (Exception)
            {
                result = false;
            }

            // Runs on both paths. It releases the stream if an exception came after opening, and
            // closing an already closed FileStream does no harm.
            if (fileStreamn != null)
            {
                fileStreamn.Close();
            }

            return result;
        }

        public bool Load(Stream stream)
        {

            try
            {
                FrameWriter reader = new FrameWriter();
                reader.SetStream(stream);

                DataHeader header = default(DataHeader);
                header.ReadFrom(reader);
                // A header of any other model ends the load before the batch header is read.
                if (header.GetModel() != GuardusModel.ThePipe)
                {
                    throw new Exception(StringTable.GetString166());
                }
                this.HeaderBlock.ReadFrom(reader);
                if (!this.ReadPackets(this.HeaderBlock, reader))
                {
                    throw new Exception(StringTable.GetString167());
                }

                this.TrailerBlock.ReadFrom(reader);

                return true;
            }

            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Always throws, whatever the path.
        /// </summary>
        public bool SaveFile(string path)
        {
            throw new Exception(StringTable.GetString168());
        }

        public bool Save(Stream stream)
        {
            throw new Exception(StringTable.GetString168());
        }
        #endregion
    }
}
