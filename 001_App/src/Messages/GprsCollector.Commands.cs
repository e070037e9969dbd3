/*
 * Implements the GPRS collector's framed command protocol in both directions. Each outgoing
 * operation builds a request in the send buffer (BeginFrame, command byte, NextSequence value,
 * payload, EndFrame), runs a TryExchange variant and reads reply fields in a fixed order; a failed
 * exchange or any exception becomes a false return. Incoming frames go through DispatchCommand to
 * Raise methods, which decode the payload, call the public handler fields and answer through
 * SendResponse or the channel Response. The currentHeader field is shared by both directions: the
 * last header sent or received decides how incoming data blocks are decoded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.ComponentModel;
using App.Settings;
using App.Usb;
using App.Commands;
using App.Protocol;
using App.Hardware;
using App.Remote;
using App.Resources2;

namespace App.Messages
{
    public partial class GprsCollector : FallbackChannelType, IUsbDevice
    {
        /// <summary>
        /// RaiseIdentity passes a fresh identity by reference; the handler fills it and returns the
        /// response code, and the filled fields are then sent back in the order ReadIdentity reads
        /// them.
        /// </summary>
        public delegate IChannelControl.ResponseCode IdentityHandler(ref DeviceIdentity identity);

        /// <summary>
        /// Requests the module identity with no payload beyond the sequence number. The reply is
        /// one flags byte, a UInt16 sequence and eight strings, read in the same order
        /// RaiseIdentity sends them. If a read throws partway, the fields already assigned stay in
        /// the caller's identity and false is returned.
        /// </summary>
        public bool ReadIdentity(ref DeviceIdentity identity, int timeout) 
        {
            bool result = true;
            try
            {
                // Every request frame in this class starts this way: open the frame, then the
                // command byte, then the sequence number, with the payload between these and
                // EndFrame.
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.ReadIdentity);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                GetSendBuffer().EndFrame();
                if (TryExchange(timeout))
                {
                    // Resets the identity before decoding, so no value from an earlier read
                    // survives when the reply is applied.
                    identity.Reset();
                    identity.RawFlags = (StorageFlags)GetReceiveBuffer().ReadByte();
                    identity.Sequence = GetReceiveBuffer().ReadUInt16();
                    identity.Manufacturer = GetReceiveBuffer().ReadString();
                    identity.Model = GetReceiveBuffer().ReadString();
                    identity.Revision = GetReceiveBuffer().ReadString();
                    identity.SerialNumber = GetReceiveBuffer().ReadString();
                    identity.Imei = GetReceiveBuffer().ReadString();
                    identity.Imsi = GetReceiveBuffer().ReadString();
                    identity.Iccid = GetReceiveBuffer().ReadString();
                    identity.SignalLevel = GetReceiveBuffer().ReadString();
                    result = (true);
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// RaiseApnQuery hands the handler the connection decoded from an incoming WriteConnection
        /// frame; any text the handler places in reply becomes the only field of the response.
        /// </summary>
        public delegate IChannelControl.ResponseCode ApnQueryHandler(ConnectionInfo connection, ref String reply);

        /// <summary>
        /// Reads the connection settings: four strings, two 4-byte IPv4 addresses, the host name, a
        /// UInt16 port and a boolean. This is the order RaiseConnection sends them in, so changing
        /// either side means changing both.
        /// </summary>
        public bool ReadConnection(ref ConnectionInfo connection, int timeout)
        {
            bool result = true;
            try
            {
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.ReadConnection);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                GetSendBuffer().EndFrame();
                if (TryExchange(timeout))
                {
                    connection.Apn = GetReceiveBuffer().ReadString();
                    connection.UserName = GetReceiveBuffer().ReadString();
                    connection.Password = GetReceiveBuffer().ReadString();
                    connection.Domain = GetReceiveBuffer().ReadString();
                    // Exactly four bytes are taken per address, so the IPAddress built here is
                    // always IPv4.
                    connection.LocalAddress = new IPAddress(((FrameWriter)GetReceiveBuffer()).ReadBytes(4));
                    connection.RemoteAddress = new IPAddress(((FrameWriter)GetReceiveBuffer()).ReadBytes(4));
                    connection.HostName = GetReceiveBuffer().ReadString();
                    connection.Port = GetReceiveBuffer().ReadUInt16();
                    connection.Enabled = GetReceiveBuffer().ReadBoolean();
                    result = (true);
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

	

        /// <summary>
        /// Sends the full connection settings in the same field order ReadConnection decodes,
        /// followed by the enabled flag. The device answers with one string, returned through
        /// reply; reply is left unchanged when the exchange fails.
        /// </summary>
        public bool WriteConnection(ConnectionInfo connection, ref String reply, int timeout)
        {
            bool result = true;
            try
            {
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.WriteConnection);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                GetSendBuffer().Write(connection.Apn);
                GetSendBuffer().Write(connection.UserName);
                GetSendBuffer().Write(connection.Password);
                GetSendBuffer().Write(connection.Domain);
                // Addresses go out as four raw bytes each, matching the 4-byte reads on the reply
                // side.
                GetSendBuffer().Write(connection.LocalAddress.GetAddressBytes(), 4);
                GetSendBuffer().Write(connection.RemoteAddress.GetAddressBytes(), 4);
                GetSendBuffer().Write(connection.HostName);
                ((FrameWriter)GetSendBuffer()).Write(connection.Port);
                ((FrameWriter)GetSendBuffer()).Write(connection.Enabled);
                GetSendBuffer().EndFrame();
                if (TryExchange(timeout))
                {
                    reply = GetReceiveBuffer().ReadString(); result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

	
        
        /// <summary>
        /// RaiseRecord passes the decoded record to this handler and stores the code it returns as
        /// the channel response.
        /// </summary>
        public delegate IChannelControl.ResponseCode RecordHandler(DeviceRecord record);

        /// <summary>
        /// Reads APN entries one request at a time. The index is passed by reference, so the index
        /// the device reports replaces the loop counter and the next request continues from that
        /// value plus one; for example, asking for 3 and receiving 7 makes the next request 8. The
        /// first failed read ends the loop, and the entries gathered so far are still returned with
        /// true.
        /// </summary>
        public bool ReadApnTable(out List<ApnEntry> entries, int timeout)
        {
            entries = new List<ApnEntry>();
            entries.Clear();
            ApnEntry entry = null;
            try
            {
                for (ushort index = 0x0000; index < 0xFFFF; index++)
                {
                    if (!ReadApnEntry(out entry, ref index, timeout)) 
                        break;

                    if (entry != null)
                        entries.Add(entry);
                }
                return (true);
            }
            catch (Exception)
            {
                entries.Clear();
                entries = null;
                return (false);
            }
        }

        /// <summary>
        /// Reads by position only; passing null for the name parts makes ReadApnEntryFull send the
        /// StringTable.GetString11() value as the key.
        /// </summary>
        public bool ReadApnEntry(out ApnEntry entry, ref ushort index, int timeout)
        {
            return ReadApnEntryFull(out entry, ref index, null, null, timeout);
        }

        /// <summary>
        /// Looks up by key instead of position: the request starts at index 0 with the key apn +
        /// userName.
        /// </summary>
        public bool ReadApnEntryByName(out ApnEntry entry, String apn, String userName, int timeout)
        {
            ushort index = 0x0000;
            return ReadApnEntryFull(out entry, ref index, apn, userName, timeout);
        }

        /// <summary>
        /// Request payload: UInt16 index and key string. Reply: the device's UInt16 index, written
        /// back through index, then the key, then the APN, user name, password and domain. A key of
        /// at least 5 characters is split after its third character; for example, "ABC12" gives Apn
        /// "ABC" and UserName "12". Shorter keys leave those two at their reset values. On failure
        /// entry is null.
        /// </summary>
        public bool ReadApnEntryFull(out ApnEntry entry, ref ushort index, String apn, String userName, int timeout)
        {
            bool result = true;
            entry = null;

            try
            {
                // A key is built only when both parts are given; with either one null, the
                // StringTable.GetString11() value is sent instead.
                String key = ((apn != null) && (userName != null)) ? apn + userName : StringTable.GetString11();

                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.ReadApn);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                ((FrameWriter)GetSendBuffer()).Write(index);
                GetSendBuffer().Write(key);
                GetSendBuffer().EndFrame();

                if (TryExchange(timeout))
                {
                    index = GetReceiveBuffer().ReadUInt16();
                    key = GetReceiveBuffer().ReadString();
                    entry = new ApnEntry();
                    entry.Reset();
                    // WriteApnEntry only sends keys of 5 or 6 characters (a 3-character APN plus a
                    // 2- or 3-character user name), so this split reverses that concatenation.
                    if (key.Length >= 5)
                    {
                        entry.Apn = key.Substring(0, 3);
                        entry.UserName = key.Substring(3, key.Length - 3);
                    }
                    ((ConnectionSettings)entry).Apn = GetReceiveBuffer().ReadString();
                    ((ConnectionSettings)entry).UserName = GetReceiveBuffer().ReadString();
                    entry.Password = GetReceiveBuffer().ReadString();
                    entry.Domain = GetReceiveBuffer().ReadString();
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                entry = null;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Rejects an entry unless its key APN has exactly 3 characters and its key user name 2 or
        /// 3; the exception thrown for this is caught below, so the caller only sees false. The key
        /// goes out as one string, followed by the four base connection strings, and the result is
        /// the exchange outcome.
        /// </summary>
        public bool WriteApnEntry(ApnEntry entry, int timeout)
        {
            bool result = true;
            try
            {
                if ((entry.Apn == null) || (entry.UserName == null) || (entry.Apn.Length != 3) || (entry.UserName.Length < 2) || (entry.UserName.Length > 3))
                    throw new Exception();

                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.EditApn);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                GetSendBuffer().Write(entry.Apn + entry.UserName);
                GetSendBuffer().Write(((ConnectionSettings)entry).Apn);
                GetSendBuffer().Write(((ConnectionSettings)entry).UserName);
                GetSendBuffer().Write(entry.Password);
                GetSendBuffer().Write(entry.Domain);
                GetSendBuffer().EndFrame();
                return TryExchange(timeout);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The result of each WriteApnEntry call is not checked, so a rejected or failed entry
        /// neither stops the loop nor changes the return value; false comes only from an exception
        /// thrown here, such as iterating a null list.
        /// </summary>
        public bool WriteApnTable(List<ApnEntry> entries, int timeout) 
        {
            bool result = true;
            try
            {
                foreach (ApnEntry entry in entries)
                    WriteApnEntry(entry, timeout);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Overwrites the four base connection strings of every entry in the caller's list with the
        /// StringTable.GetString11() value, keeping the key fields, and then writes each entry. As
        /// in WriteApnTable, the per-entry results are not checked.
        /// </summary>
        public bool ClearAndWriteApnTable(List<ApnEntry> entries, int timeout)
        {
            bool result = true;
            try
            {                
                foreach (ApnEntry entry in entries)
                {
                    ((ConnectionSettings)entry).Apn = StringTable.GetString11();
                    ((ConnectionSettings)entry).UserName = StringTable.GetString11();
                    entry.Password = StringTable.GetString11();
                    entry.Domain = StringTable.GetString11();
                    WriteApnEntry(entry, timeout);
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sends command byte 0xB0 and reads a UInt16 reply. The first argument to
        /// TryExchangeWithTimeout is 2, which matches the two bytes read afterwards. On failure
        /// counter stays 0 and false is returned; the exception message is not passed on.
        /// </summary>
        public bool ReadCounter(out ushort counter, int timeout)
        {            
            counter = 0x00;
            try
            {
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)0xB0);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                GetSendBuffer().EndFrame();
                if (!TryExchangeWithTimeout(2, timeout))
                    throw new Exception(StringTable.ReadCounterError());

                counter = GetReceiveBuffer().ReadUInt16();
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Sends command byte 0xB1 with the new UInt16 value and expects no reply data.
        /// </summary>
        public bool WriteCounter(ushort counter, int timeout)
        {            
            try
            {
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)0xB1);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                ((FrameWriter)GetSendBuffer()).Write(counter);
                GetSendBuffer().EndFrame();
                if (!TryExchangeWithTimeout(0, timeout))
                    throw new Exception(StringTable.WriteCounterError());

                return true;
            }
            catch (Exception)
            {
                return false;
            }           
        }



        /// <summary>
        /// Sends command byte 0xB3 with no payload and no expected reply data.
        /// </summary>
        public bool ResetCounter(int timeout)
        {            
            try
            {
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)0xB3);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                GetSendBuffer().EndFrame();
                if (!TryExchangeWithTimeout(0, timeout))
                    throw new Exception(StringTable.WriteCounterError());

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Reads length bytes starting at address, in requests of at most GetActiveCode() bytes,
        /// each carrying the absolute address and the size asked for. For example, length 1000 with
        /// a limit of 256 gives requests at offsets 0, 256, 512 and 768, the last asking for 232
        /// bytes. Every success resets the retry count; six failed exchanges in a row end the read
        /// with false. The read value counts the bytes copied so far, including when false is
        /// returned.
        /// </summary>
        public bool ReadMemory(uint address, ushort length, byte[] buffer, int offset, int timeout, out int read, ref ProgressTracker progress)
        {
            read = 0;

            int retries = 0x00;
            int maxRetries = 0x05;
            ushort remaining = length;
            ushort chunkSize = 0x00;
            // Starting at -5 means the first successful chunk always reports progress, since any
            // percent of 0 or more reaches the threshold of lastPercent + 5.
            int lastPercent = -0x05;

            try
            {
                while (remaining > 0x00)
                {
                    // The requested size is the smaller of what is still missing and the
                    // per-request limit.
                    chunkSize = (ushort)Math.Min((int)remaining, GetActiveCode());                    
                    GetSendBuffer().BeginFrame();
                    ((FrameWriter)GetSendBuffer()).Write((byte)0xB2);
                    ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                    ((FrameWriter)GetSendBuffer()).Write((uint)(address + read));
                    ((FrameWriter)GetSendBuffer()).Write(chunkSize);
                    GetSendBuffer().EndFrame();

                    if (TryExchangeWithTimeout(0, timeout))
                    {
                        // The data length is taken from the reply, three bytes fewer than its byte
                        // count, not from the size requested. A short reply therefore advances the
                        // address only by what actually arrived.
                        chunkSize = (ushort)(GetReceiveBuffer().GetByteCount() - 0x03);
                        byte[] chunk = ((FrameWriter)GetReceiveBuffer()).ReadBytes(chunkSize);
                        Array.Copy(chunk, 0x00, buffer, offset + read, chunkSize);
                        remaining -= chunkSize;

                        retries = 0x00;
                        read += chunkSize;
                      
                        if (!progress.IsInvalid())
                        {
                            progress.Increment();

                            // Progress is reported in steps of at least five percent, plus once
                            // more at exactly 100, so a long read does not raise an event for
                            // every chunk.
                            if ((progress.Percent >= lastPercent + 5) || (progress.Percent == 100))
                            {
                                ReportProgress(progress, progress.Code);
                                lastPercent = progress.Percent;
                            }
                        }
                      
                        // The device can end the transfer early, either with an EndOfData response
                        // or with a reply that has no data bytes.
                        if (((IChannelControl)this).Response == IChannelControl.ResponseCode.EndOfData)
                            break;

                        if (chunkSize == 0x00)
                            break;
                    }
                    else
                    {
                        if (retries >= maxRetries)
                            throw new Exception(StringTable.ReadMemoryError());

                        retries++;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }               
        }

        /// <summary>
        /// The command argument is not used: ReadMemory always sends 0xB2. The buffer is forwarded
        /// as it is and never replaced.
        /// </summary>
        protected bool ReadMemoryChunk(byte command, uint address, ref byte[] buffer, int offset, ushort length, int timeout, out int read, ref ProgressTracker progress)
        {
            return ReadMemory(address, length, buffer, offset, timeout, out read, ref progress);
        }



        /// <summary>
        /// Payload: the timeout in whole seconds as one byte, then the command's ASCII bytes, then
        /// a carriage return when AppendCarriageReturn is set and the command has none. Integer
        /// division and the byte cast mean 2500 ms is sent as 2, and 300000 ms as 300, truncated to
        /// 44. On failure response is null.
        /// </summary>
        public bool SendAtCommand(String command, out String response, int timeout)
        {
            try
            {              
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.SendAt);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                ((FrameWriter)GetSendBuffer()).Write((byte)(timeout / 1000));
                GetSendBuffer().Write(Encoding.ASCII.GetBytes(command), command.Length);
               
                if ((appendCarriageReturn) && (command.IndexOf('\r') == -1) )
                      ((FrameWriter)GetSendBuffer()).Write((byte)13);
                
                GetSendBuffer().EndFrame();

                if (!TryExchange(timeout))
                    throw new Exception(String.Format(StringTable.AtCommandErrorFormat(), command));

                // Places a 0x00 byte just past the received data and puts the read position back,
                // so the reply text is followed by a zero byte when ReadString reads it.
                long position = GetReceiveBuffer().Stream().Position;
                GetReceiveBuffer().Stream().Position = GetReceiveBuffer().GetByteCount();
                ((FrameWriter)GetReceiveBuffer()).Write((byte)0x00);
                GetReceiveBuffer().Stream().Position = position;

                response = GetReceiveBuffer().ReadString();
                return (true);
            }
            catch (Exception)
            {
                response = null;
                return (false);
            }
        }

        /// <summary>
        /// The last data header sent by WriteDataHeader or received by RaiseDataBlock.
        /// RaiseBlockRead uses its model to choose how an incoming block is laid out; before any
        /// header it holds the default value.
        /// </summary>
        private DataHeader currentHeader;

        /// <summary>
        /// Routes incoming frames by the last command code received; codes not listed go to the
        /// base class. An exception from any handler becomes a NotSupported response. An incoming
        /// WriteHeader is decoded by RaiseDataBlock and an incoming WriteBlock by RaiseBlockRead.
        /// </summary>
        protected override void DispatchCommand()
        {
            try
            {
                switch (CurrentCommand)
                {

                    case CommandCode.ReadIdentity:
                        RaiseIdentity();
                        break;

                    case CommandCode.ReadConnection:
                        RaiseConnection();
                        break;

                    case CommandCode.WriteConnection:
                        RaiseApnQuery();
                        break;

                    case CommandCode.WriteHeader:
                        RaiseDataBlock();
                        break;

                    case CommandCode.WriteBlock:
                        RaiseBlockRead();
                        break;

                    case CommandCode.EndTransmission:
                        RaiseEndOfTransmission();
                        break;

                    default:
                        base.DispatchCommand();
                        break;
                }
            }
            catch (Exception)
            {
                ((IChannelControl)this).Response = IChannelControl.ResponseCode.NotSupported;
            }
        }

        /// <summary>
        /// Remembers the header before sending it, so currentHeader changes even when the exchange
        /// fails. Payload: version, model as one byte, firmware and bootloader as UInt16 values,
        /// record count, then the serial number. TryExchangeChecked receives no timeout from the
        /// caller here.
        /// </summary>
        public bool WriteDataHeader(DataHeader header)
        {                       
            try
            {
                currentHeader = header;
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.WriteHeader);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                ((FrameWriter)GetSendBuffer()).Write(header.GetHeaderVersion());
                ((FrameWriter)GetSendBuffer()).Write((byte)(ushort)header.GetModel());
                ((FrameWriter)GetSendBuffer()).Write((ushort)header.GetFirmwareVersion());
                ((FrameWriter)GetSendBuffer()).Write((ushort)header.GetBootloader());
                ((FrameWriter)GetSendBuffer()).Write(header.GetRecordCount());
                // For this model the serial goes out as raw bytes with positions 1 to 6 reversed:
                // [s0,s1,s2,s3,s4,s5,s6,s7] becomes [s0,s6,s5,s4,s3,s2,s1,s7]. RaiseDataBlock
                // reverses the same range when receiving, and also inverts the last byte there.
                if (header.GetModel() == GuardusModel.CollectorGPRS)
                {
                    byte[] serial = (byte[])header.GetSerial();
                    Array.Reverse(serial, 1, 6);
                    GetSendBuffer().Write(serial, serial.Length);
                }
                else
                {
                    header.GetSerial().WriteTo((IRemoteSink)GetSendBuffer());
                }
                GetSendBuffer().EndFrame();
                if (!TryExchangeChecked(0x00, 0x00, false))
                    throw new Exception(StringTable.WriteDataError());           

                return true;
            }
            catch (Exception)
            {
                return false;
            }           
        }

        /// <summary>
        /// Polls the device status by sending an empty WriteBlock at address 0, the same shape
        /// RaiseBlockRead treats as a status request on the receiving side. The one reply byte is
        /// cast to ResultCode; status is left unchanged on failure.
        /// </summary>
        public bool ReadStatus(int timeout, ref ResultCode status)
        {
            try
            {
                DataBlock block = default(DataBlock);
                block.Address = 0u;
                block.Data = new byte[0];
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.WriteBlock);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                block.WriteTo((IRemoteSink)GetSendBuffer());
                GetSendBuffer().EndFrame();
                if (!TryExchangeWithTimeout(1, timeout))
                    throw new Exception(StringTable.WriteDataError());

                status = (ResultCode)GetReceiveBuffer().ReadByte();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Without a handler the request is answered NotSupported. Otherwise the handler fills a
        /// new identity, and its fields are sent in the order ReadIdentity reads them, with the
        /// flags narrowed to a byte.
        /// </summary>
        protected void RaiseIdentity()
        {
            if (OnIdentityRequest != null)
            {
                DeviceIdentity identity = new DeviceIdentity();
                IChannelControl.ResponseCode code = OnIdentityRequest(ref identity);
                base.SendResponse(code, new object[] { (byte)identity.RawFlags, identity.Sequence, identity.Manufacturer, identity.Model, identity.Revision, identity.SerialNumber, identity.Imei, identity.Imsi, identity.Iccid, identity.SignalLevel });
            }
            else
            {
                ((IChannelControl)this).Response = IChannelControl.ResponseCode.NotSupported;
            }
        }

        /// <summary>
        /// Serves the peer's ReadConnection: the handler fills a new ConnectionInfo, and its fields
        /// are sent back in the order ReadConnection expects.
        /// </summary>
        protected void RaiseConnection()
        {
            if (OnConnectionRequest != null)
            {
                // Cria uma estrutura de dados para guardar as configurações de rede do GSM.
                ConnectionInfo connection = new ConnectionInfo();

                // Delega o processamento do comando ao proprietario do handle do serviço.
                IChannelControl.ResponseCode code = OnConnectionRequest(ref connection);
                // Reply fields in the order ReadConnection reads them, with enabled as a byte after the port.
                base.SendResponse(code, new object[] { connection.Apn, connection.UserName, connection.Password, connection.Domain, connection.LocalAddress, connection.RemoteAddress, connection.HostName, connection.Port, (byte)(connection.Enabled ? 1 : 0) });
            }
            else
            {
                ((IChannelControl)this).Response = IChannelControl.ResponseCode.NotSupported;
            }
        }

        /// <summary>
        /// Decodes an incoming WriteConnection payload up to the port and passes it to OnApnQuery.
        /// The reply string starts as the StringTable.GetString11() value and is sent back after
        /// the handler may have changed it.
        /// </summary>
        protected void RaiseApnQuery()
        {
            if (OnApnQuery != null)
            {
                String reply = StringTable.GetString11();

                ConnectionInfo connection = new ConnectionInfo();
                connection.Apn = GetReceiveBuffer().ReadString();
                connection.UserName = GetReceiveBuffer().ReadString();
                connection.Password = GetReceiveBuffer().ReadString();
                connection.Domain = GetReceiveBuffer().ReadString();
                connection.LocalAddress = GetReceiveBuffer().ReadIPAddress();
                connection.RemoteAddress = GetReceiveBuffer().ReadIPAddress();
                connection.HostName = GetReceiveBuffer().ReadString();
                connection.Port = GetReceiveBuffer().ReadUInt16();

                IChannelControl.ResponseCode code = OnApnQuery(connection, ref reply);

                base.SendResponse(code, new object[] { reply });
            }
            else
            {
                ((IChannelControl)this).Response = IChannelControl.ResponseCode.NotSupported;
            }
        }

        /// <summary>
        /// The handler fills a zero-initialised record passed by reference, and its nine fields are
        /// sent back in field order.
        /// </summary>
        protected void RaiseDataHeader()
        {
            if (OnDataHeader != null)
            {
                DeviceRecord record = default(DeviceRecord);
                IChannelControl.ResponseCode code = OnDataHeader(ref record);
                base.SendResponse(code, new object[] { record.Field1, record.Field2, record.Field3, record.Field4, record.Field5, record.Field6, record.Field7, record.Field8, record.Field9 });
            }
            else
            {
                ((IChannelControl)this).Response = IChannelControl.ResponseCode.NotSupported;
            }
        }

        /// <summary>
        /// Decodes a record as four UInt16 values, three bytes, one UInt16 and one byte. The
        /// handler's return code becomes the channel response directly; no payload is sent back.
        /// </summary>
        protected void RaiseRecord()
        {
            if (OnRecord != null)
            {
                DeviceRecord record = default(DeviceRecord);
                record.Reset();
                record.Field1 = GetReceiveBuffer().ReadUInt16();
                record.Field2 = GetReceiveBuffer().ReadUInt16();
                record.Field3 = GetReceiveBuffer().ReadUInt16();
                record.Field4 = GetReceiveBuffer().ReadUInt16();
                record.Field5 = GetReceiveBuffer().ReadByte();
                record.Field6 = GetReceiveBuffer().ReadByte();
                record.Field7 = GetReceiveBuffer().ReadByte();
                record.Field8 = GetReceiveBuffer().ReadUInt16();
                record.Field9 = GetReceiveBuffer().ReadByte();
                ((IChannelControl)this).Response = OnRecord(record);
            }
            else
            {
                ((IChannelControl)this).Response = IChannelControl.ResponseCode.NotSupported;
            }
        }

     

         public delegate IChannelControl.ResponseCode EndHandler();

        /// <summary>
        /// Decodes a header in the layout WriteDataHeader writes. For this model the serial is 8
        /// bytes: the last byte is bit-inverted (0x0F becomes 0xF0) and positions 1 to 6 are
        /// reversed. Other models take the rest of the frame as the serial. The header is stored in
        /// currentHeader before the handler runs, so the blocks that follow are read with this
        /// model. Without a handler the frame is ignored and currentHeader is not changed.
        /// </summary>
        protected void RaiseDataBlock()
        {
            if (OnDataBlock != null)
            {
                DataHeader header = default(DataHeader);
                header.SetHeaderVersion(GetReceiveBuffer().ReadByte());
                header.SetModel((GuardusModel)(ushort)GetReceiveBuffer().ReadByte());
                header.SetFirmwareVersion((FirmwareVersion)GetReceiveBuffer().ReadUInt16());
                header.SetBootloader((FirmwareVersion)GetReceiveBuffer().ReadUInt16());
                header.SetRecordCount(GetReceiveBuffer().ReadUInt16());
                if (header.GetModel() == GuardusModel.CollectorGPRS)
                {
                    byte[] serial = ((FrameWriter)GetReceiveBuffer()).ReadBytes(8);
                    serial[7] = (byte)~serial[7];
                    Array.Reverse(serial, 1, 6);
                    header.SetSerial((DeviceSerial)serial);
                }
                else
                {
                    byte[] serial = GetReceiveBuffer().ReadRemaining();
                    header.SetSerial((DeviceSerial)serial);
                }

                currentHeader = header;
                OnDataBlock(header);
            }
        }

        /// <summary>
        /// Block layout follows the model in currentHeader: for this model it is a UInt16 address,
        /// a UInt16 length and that many bytes, and for others DataBlock decodes itself. A block at
        /// address 0 with no data is a status poll: it is answered with one status byte from
        /// OnStatusRequest and is not passed to OnBlockRead. OnStatusRequest is called without a
        /// null check; if it is null, the exception reaches DispatchCommand and the reply becomes
        /// NotSupported.
        /// </summary>
        protected void RaiseBlockRead()
        {
            if (OnBlockRead != null)
            {
                DataBlock block = default(DataBlock);
               
                if (currentHeader.GetModel() == GuardusModel.CollectorGPRS)
                {
                    block.Address = (uint)GetReceiveBuffer().ReadUInt16();
                    ushort length = GetReceiveBuffer().ReadUInt16();
                    block.Data = ((FrameWriter)GetReceiveBuffer()).ReadBytes(length);
                }
                else
                {
                    block.ReadFrom((IRemoteSink)GetReceiveBuffer());                   
                }

                if (block.Address == 0x00)
                {
                    if ((block.Data == null) || (block.Data.Length == 0))
                    {
                        ResultCode status;

                        IChannelControl.ResponseCode code = OnStatusRequest(out status);

                        base.SendResponse(code, new object[] { (byte)status });
                        return;
                    }
                }

                OnBlockRead(block);
            }
        }


        /// <summary>
        /// Splits the data into blocks of at most 0xFFFF bytes and stops at the first block that
        /// fails. Each block's address is narrowed to UInt16, so with address 0 and count 70000 the
        /// blocks go to 0 (65535 bytes) and 65535 (4465 bytes). A count of 0 sends nothing and
        /// returns true.
        /// </summary>
        public bool WriteData(ushort address, byte[] data, int offset, int count)
        {
            bool result = true;
            try
            {
                int written = 0;
                int chunkSize = 0;

                byte[] chunk = new byte[0];
                
                while ((written < count) && (result != false))
                {
                    chunkSize = Math.Min(0xFFFF, count - written);
                    // The same array is resized for each block; only the last block can be shorter
                    // than 0xFFFF.
                    Array.Resize(ref chunk, chunkSize);
                    Array.Copy(data, offset + written, chunk, 0, chunkSize);
                    result = WriteDataBlock((ushort)(address + written), chunk);
                    written += chunkSize;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        protected bool WriteDataBlock(ushort address, byte[] data)
        {
            bool result;
            try
            {
                DataBlock block = default(DataBlock);
                block.Address = (uint)address;
                block.Data = data;
                result = WriteBlock(block);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        

        /// <summary>
        /// Sends one block in DataBlock's own encoding and succeeds only if the checked exchange
        /// does. No timeout is passed by the caller.
        /// </summary>
        public bool WriteBlock(DataBlock block)
        {         
            try
            {
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.WriteBlock);                
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                block.WriteTo((IRemoteSink)GetSendBuffer());
                GetSendBuffer().EndFrame();
                if (!TryExchangeChecked(0x00, 0x00, false))
                    throw new Exception(StringTable.WriteDataError());

                return true;
            }
            catch (Exception)
            {
                return false;
            }           
        }

        /// <summary>
        /// The handler's return code is discarded and no response is set here.
        /// </summary>
        protected void RaiseEndOfTransmission()
        {
            if (OnEndOfTransmission != null)
                OnEndOfTransmission();
        }
        /// <summary>
        /// Signals the end of a data transfer with no payload, using the same checked exchange as
        /// the header and block writes.
        /// </summary>
        public bool SendEndOfTransmission()
        {            
            try
            {
                GetSendBuffer().BeginFrame();
                ((FrameWriter)GetSendBuffer()).Write((byte)CommandCode.EndTransmission);
                ((FrameWriter)GetSendBuffer()).Write(NextSequence());
                GetSendBuffer().EndFrame();
                if (!TryExchangeChecked(0x00, 0x00, false))
                    throw new Exception(StringTable.WriteDataError());

                return true;
            }
            catch (Exception)
            {
                return false;
            }           
        }

        public override uint LegacyByteCount()
        {
            return 0x04;
        }

        /// <summary>
        /// The overrides below send nothing. The ones that set or read time report success, and
        /// TryReadDate leaves time unchanged; all the others report failure, and LegacyGetFlag also
        /// sets value to false.
        /// </summary>
        public override bool TrySetFlag(bool value, int timeout)
        {
            return (false);
        }

        public override bool TrySetFlagList(bool value, ChannelLimits[] limits, int timeout)
        {
            return (false);
        }

        public override bool TrySetTime(DateTime time, int timeout)
        {
            return true;
        }

        public override bool TrySetTimestamp(DateTime time, Flag flag, int timeout)
        {
            return true;
        }

        public override bool TryReadDate(ref DateTime time, int timeout)
        {
            return true;
        }

        public override bool LegacyNotify(Priority priority, Reserved reserved, int timeout)
        {
            return (false);
        }

        public override bool LegacyGetFlag(out bool value, int timeout)
        {
            value = false;
            return (false);
        }

        public override bool LegacyNotifyCode(Priority priority, uint code, int timeout)
        {
            return (false);
        }

        public override bool TryReset(int timeout)
        {
            return false;
        }

        public override bool LegacySetWord(ref ushort value, int timeout)
        {
            return (false);
        }

        public override bool LegacySetWordAlt(ref ushort value, int timeout)
        {
            return (false);
        }

        public GprsCollector(CommandPacket u)
            : base(u)
        {

        }

        #region Eventos

        public delegate IChannelControl.ResponseCode ConnectionHandler(ref ConnectionInfo connection);

        /// <summary>
        /// The handler fields are public and may be null. For the identity, connection, APN,
        /// data-header and record requests, a null handler is answered NotSupported; for data
        /// blocks and end of transmission, a null handler means the frame is ignored.
        /// </summary>
        public IdentityHandler OnIdentityRequest;

        public ConnectionHandler OnConnectionRequest;

        public ApnQueryHandler OnApnQuery;

        public delegate IChannelControl.ResponseCode DataHeaderHandler(ref DeviceRecord record);

        public DataHeaderHandler OnDataHeader;

        public delegate IChannelControl.ResponseCode DataBlockHandler(Object data);

        public RecordHandler OnRecord;

        /// <summary>
        /// One delegate type serves both block events: RaiseDataBlock passes a DataHeader and
        /// RaiseBlockRead a DataBlock, both as Object, and the codes they return are discarded.
        /// </summary>
        public DataBlockHandler OnDataBlock;

        public DataBlockHandler OnBlockRead;

        public delegate IChannelControl.ResponseCode ResultHandler(out ResultCode status);

        /// <summary>
        /// Called for status polls without a null check, unlike the other handlers.
        /// </summary>
        public ResultHandler OnStatusRequest;

        public EndHandler OnEndOfTransmission;

        /// <summary>
        /// Starts true, so SendAtCommand adds a carriage return to commands that lack one unless
        /// the caller turns this off.
        /// </summary>
        private bool appendCarriageReturn = true;
        #endregion Eventos

        #region Propriedades

        public bool AppendCarriageReturn
        {
            get { return appendCarriageReturn; }
            set { appendCarriageReturn = value; }
        }

        /// <summary>
        /// The command byte of the last frame received, as the base class reports it.
        /// </summary>
        protected CommandCode CurrentCommand
        {
            get { return (CommandCode)base.GetLastCommand(); }
        }

        #endregion Propriedades

        #region Enum CommandCode

        /// <summary>
        /// The byte values sent on the wire as the first payload byte. The counter and memory
        /// commands use the literal bytes 0xB0 to 0xB3, which are not listed here.
        /// </summary>
        public enum CommandCode : byte
        {
            [Description("Lê informação de conexão do módulo GSM/GPRS.")]
            ReadConnection = 0x91,
            [Description("Lê informações de identificação do módulo GSM/GPRS.")]
            ReadIdentity = 0x90,
            [Description("Grava informação de conexão no módulo GSM/GPRS.")]
            WriteConnection = 0x92,
            [Description("Lê uma entrada na tabela de APNs cadastradas.")]
            ReadApn = 0x93,
            [Description("Adiciona/Remove uma entrada na tabela de APNs cadastradas.")]
            EditApn = 0x94,
            [Description("Comando que indica o fim da transmissão.")]
            EndTransmission = 0xBD,
            [Description("Grava o cabeçalho de dados do Collector GPRS.")]
            WriteHeader = 0xBE,
            [Description("Grava um bloco de dados do Collector GPRS.")]
            WriteBlock = 0xBF, 
            [Description("Envia um comando AT para o Módulo GPRS.")]
            SendAt = 0xDA,
        }

        #endregion Enum CommandCode
    }
}
