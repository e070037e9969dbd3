/*
 * Runs a command-and-reply protocol over the base channel's send and receive buffers. Each command
 * follows the same sequence: BeginFrame, the command byte, the value from NextSequence, any
 * arguments (table name, paging words, a date or an IPacketComparable payload), EndFrame, then
 * TryExchange with a timeout. After a successful exchange, reply fields are read from the receive
 * buffer. The command methods turn any exception into a false return, setting zero or null in
 * their out parameters. The members marked Obsolete return fixed values without touching the
 * device.
 */
using System;


using System.Threading;



using Priteren.GolComm.Properties;

using App.Commands;
using App.Hardware;
using App.Monitoring;
using App.Protocol;
using App.Resources2;
using App.Settings;
using App.Usb;

namespace App.Files
{
    public class GuardusDeviceSession : FallbackChannelType, IUsbDevice
    {

        /// <summary>
        /// Casts whatever byte the base reports as the last command; a byte that matches no member
        /// still casts without error.
        /// </summary>
        protected DeviceCommand ActiveCommand
        {
            get { return (DeviceCommand)base.GetLastCommand(); }
        }

        /// <summary>
        /// Each member's underlying byte is written as the first byte of a frame, so changing a
        /// value changes what is put on the wire.
        /// </summary>
        public enum DeviceCommand : byte
        {
            

            /// <summary>
            /// Comando para Força a reinicialização do monitor.
            /// </summary>
            [System.ComponentModel.Description("Força a reinicialização do monitor.")]
            Reset = (byte)66,
 
            /// <summary>
            /// Comando para o relógio de tempo-real.
            /// </summary>
            [System.ComponentModel.Description("Atualiza horário do relógio de tempo-real.")]
            SetClock = (byte)70,
            /// <summary>
            /// Comando para o relógio de tempo-real.
            /// </summary>
            [System.ComponentModel.Description("Lê horário do relógio de tempo-real.")]
            GetClock = (byte)71,
            /// <summary>
            /// Comando para sinalização sonora e/ou luminosa.
            /// </summary>
            [System.ComponentModel.Description("Ativa sinalização sonora arg/ou luminosa.")]
            Buzzer = (byte)69,
            /// <summary>
            /// Comando que apenas responde positivamente.
            /// </summary>
            [System.ComponentModel.Description("Apenas responde positivamente.")]
            Ack = (byte)65,

            [System.ComponentModel.Description("Lê valor da tensão de bateria.")]
            ReadBattery = (byte)72,

            [System.ComponentModel.Description("Lê informações de identificação do bastão.")]
            ReadIdentity = (byte)73,

            [System.ComponentModel.Description("Lê as configurações do Guardus")]
            ReadSettingsCommand = (byte)76,

            [System.ComponentModel.Description("Grava as configurações do Guardus")]
            WriteSettingsCommand = (byte)77,

            [System.ComponentModel.Description("Lê a tabela de eventos do Guardus")]
            ReadEvents = (byte)78,

            [System.ComponentModel.Description("Grava a tabela de eventos do Guardus")]
            WriteEvents = (byte)79,

            [System.ComponentModel.Description("Limpa os dados da tabela")]
            ClearTableCommand = (byte)90,

            [System.ComponentModel.Description("Comando para verificar o tamanho da tabela, em número de itens.")]
            GetTableSizeCommand = (byte)91,

            [System.ComponentModel.Description("Deleta elementos da tabela.")]
            DeleteRecordsCommand = (byte)92
        }

 

        /// <summary>
        /// Constructor
        /// </summary>
        public GuardusDeviceSession(CommandPacket packet) : base(packet)
        {
            ((IChannelControl)this).SetSequence(0);
        }

        /// <summary>
        /// Each pair holds a normal label and an Alt label, each read once from StringTable when
        /// the class is first used.
        /// </summary>
        public static class MessageLabels
        {
            public static string LabelOne = StringTable.mX();

            public static string LabelOneAlt = StringTable.mx();

            public static string LabelTwo = StringTable.mY();

            public static string LabelTwoAlt = StringTable.my();


            public static string LabelThree = StringTable.mZ();

            public static string LabelThreeAlt = StringTable.mz();

            public static string LabelFour = StringTable.NA();

            public static string LabelFourAlt = StringTable.Na();

            public static string LabelFive = StringTable.NB();

            public static string LabelFiveAlt = StringTable.Nb();


        }

        /// <summary>
        /// Immediate makes WriteEventTable clear the named table before writing; Deferred writes
        /// without clearing.
        /// </summary>
        public enum WriteOption
        {
            Immediate,

            Deferred
        } 

        #region agora usa as funções da machine
        /// <summary>
        /// The frame carries the command byte, the sequence value, then whatever payload.WriteTo
        /// serializes. Only success or failure of the exchange matters; no reply data is read. Any
        /// exception, including a false TryExchange, gives false.
        /// </summary>
        protected bool SendPayload(DeviceCommand command, ref IPacketComparable payload, int timeout)
        {

            try
            {
                //pega o buffer
                base.GetSendBuffer().BeginFrame();
                //coloca o status
                ((FrameWriter)base.GetSendBuffer()).Write((byte)command);
                //coloca a orelha
                ((FrameWriter)base.GetSendBuffer()).Write(base.NextSequence());
                //diz o comando
                payload.WriteTo(base.GetSendBuffer());
                //manda os bts ate o final
                base.GetSendBuffer().EndFrame();
                //checa
                if (!base.TryExchange(timeout))
                    throw new Exception(StringTable.mU());
                //successo
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The request carries only the command byte and sequence value. The reply body is
        /// deserialized into the caller's payload object, so the caller supplies an instance of the
        /// expected type.
        /// </summary>
        protected bool ReceivePayload(DeviceCommand command, ref IPacketComparable payload, int timeout)
        {
            try
            {
                //pega o buffer
                base.GetSendBuffer().BeginFrame();
                //coloca o status
                ((FrameWriter)base.GetSendBuffer()).Write((byte)command);
                //coloca a orelha
                ((FrameWriter)base.GetSendBuffer()).Write(base.NextSequence());
                //manda os bts ate o final
                base.GetSendBuffer().EndFrame();
                //checa
                if (!base.TryExchange(timeout))
                    throw new Exception(string.Format(StringTable.mu(), (object)payload.GetType().ToString()));

                // Reached only after a successful exchange, so the receive buffer holds the reply
                // to this request. If ReadFrom throws, the payload may be left partly filled and
                // false is returned.
                payload.ReadFrom(base.GetReceiveBuffer());
                //successo
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Wraps ReceivePayload with the settings command. On success it also advances and reports
        /// progress, in that order, so the reported value includes this step.
        /// </summary>
        public bool ReadSettings(IPacketComparable settings, int timeout, ref ProgressTracker progress)
        {
            try
            {
                //envia usando a classe pai
                if(!this.ReceivePayload(DeviceCommand.ReadSettingsCommand, ref settings, timeout))
                    throw new Exception(StringTable.mV());
                else
                {
                    // The short overload passes default(ProgressTracker); progress is advanced and
                    // reported only when IsInvalid returns false.
                    if (!progress.IsInvalid())
                    {
                        progress.Increment();
                        ((IChannelControl)this).ReportProgress(progress, progress.Code);
                    }
                    return true;
                }
                    
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ReadSettings(IPacketComparable settings, int timeout)
        {
            // Gives the caller a progress-free form by handing a default tracker to the full
            // overload.
            ProgressTracker progress;
            progress = default(ProgressTracker);
            return this.ReadSettings(settings, timeout, ref progress);
        }

        /// <summary>
        /// Função que grava dados no Monitor
        /// </summary>
        public bool WriteSettings(IPacketComparable settings, int timeout, ref ProgressTracker progress)
        {
            // Mirrors ReadSettings, but sends the settings through SendPayload with the write
            // command; a failed send returns false and reports no progress.
            try
            {
                //envia usando a classe pai
                if (!this.SendPayload(DeviceCommand.WriteSettingsCommand, ref settings, timeout))
                    throw new Exception(StringTable.mv());
                else
                {
                    if (!progress.IsInvalid())
                    {
                        progress.Increment();
                        ((IChannelControl)this).ReportProgress(progress, progress.Code);
                    }
                    return true;
                }                  
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern as the ReadSettings short overload: a default tracker goes to the full
        /// overload.
        /// </summary>
        public bool WriteSettings(IPacketComparable settings, int timeout)
        {
            ProgressTracker progress;
            progress = default(ProgressTracker);
            return this.WriteSettings(settings, timeout, ref progress);
        }
        #endregion



        #region Comandos do Collector

        /// <summary>
        /// Sends the table name and reads one UInt16 from the reply as the item count, so size is
        /// in the range 0 to 65535.
        /// </summary>
        public bool GetTableSize(string tableName, out int size, int timeout)
        {
            try
            {
                //pega o buffer
                base.GetSendBuffer().BeginFrame();
                //coloca o status
                ((FrameWriter)base.GetSendBuffer()).Write((byte)DeviceCommand.GetTableSizeCommand);
                //coloca a orelha
                ((FrameWriter)base.GetSendBuffer()).Write(base.NextSequence());
                //a string
                base.GetSendBuffer().Write(tableName);
                //manda os bts ate o final
                base.GetSendBuffer().EndFrame();
                //checa
                if (!base.TryExchange(timeout))
                    throw new Exception(StringTable.mW());
                //pega o resultado
                size = base.GetReceiveBuffer().ReadUInt16();
                return true;
            }
            catch (Exception)
            {
                // size is an out parameter and must be set on every path, so failure reports zero
                // items.
                size = 0;
                return false;
            }
        }

        /// <summary>
        /// Função que lê a tabela de eventos.
        /// </summary>
        public bool ReadEventTable(string tableName, ushort start, ushort count, IPacketComparable table, int timeout, out ushort total)
        {
            // The request carries the table name, then start and count as ushort paging values.
            // For example, start 20 and count 10 asks for the page beginning at item 20.
            try
            {

                //pega o buffer
                base.GetSendBuffer().BeginFrame();
                //coloca o status
                ((FrameWriter)base.GetSendBuffer()).Write((byte) DeviceCommand.ReadEvents);
                //coloca a orelha
                ((FrameWriter)base.GetSendBuffer()).Write(base.NextSequence());

                base.GetSendBuffer().Write(tableName);

                //faz a paginação
                ((FrameWriter)base.GetSendBuffer()).Write(start);
                ((FrameWriter)base.GetSendBuffer()).Write(count);

                //manda os bts ate o final
                base.GetSendBuffer().EndFrame();
                //checa
                if (!base.TryExchange(timeout))
                    throw new Exception(StringTable.mU());
                else
                {
                    // The reply starts with the total as a UInt16, followed by the table data.
                    // Reading in any other order would misalign the buffer.
                    total = base.GetReceiveBuffer().ReadUInt16();
                    table.ReadFrom(base.GetReceiveBuffer());
                    return true;
                }

            }
            catch (Exception)
            {
                total = 0;
                // Setting null changes only this method's copy of the reference; the caller's
                // table object stays as it is and may be partly filled.
                table = null;
                return false;
            }
        }

        /// <summary>
        /// With Immediate, two frames go out, ClearTable then the write, each with its own sequence
        /// value. The write goes ahead whatever ClearTable returns.
        /// </summary>
        public bool WriteEventTable(GuardusDeviceSession.WriteOption option, string tableName, IPacketComparable table, int timeout)
        {
            try
            {
                if (option == WriteOption.Immediate)
                    this.ClearTable(tableName, timeout);

                //pega o buffer
                base.GetSendBuffer().BeginFrame();
                //coloca o status
                ((FrameWriter)base.GetSendBuffer()).Write((byte)DeviceCommand.WriteEvents);
                //coloca a orelha
                ((FrameWriter)base.GetSendBuffer()).Write(base.NextSequence());

                base.GetSendBuffer().Write(tableName);

                // The table is serialized after the name, so the name comes before the rows in the
                // frame.
                table.WriteTo(base.GetSendBuffer());
              
                //manda os bts ate o final
                base.GetSendBuffer().EndFrame();
                //checa
                if (!base.TryExchange(timeout))
                    throw new Exception(StringTable.mw());

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Sends the command, sequence value and table name. Success depends only on the exchange;
        /// no reply data is read.
        /// </summary>
        public bool ClearTable(string tableName, int timeout)
        {
            try
            {
                //pega o buffer
                base.GetSendBuffer().BeginFrame();
                //coloca o status
                ((FrameWriter)base.GetSendBuffer()).Write((byte)DeviceCommand.ClearTableCommand);
                //coloca a orelha
                ((FrameWriter)base.GetSendBuffer()).Write(base.NextSequence());
                //a string
                base.GetSendBuffer().Write(tableName);
                //manda os bts ate o final
                base.GetSendBuffer().EndFrame();
                //checa
                if (!base.TryExchange(timeout))
                    throw new Exception(StringTable.mw());
                //successo
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The cutoff date goes through FrameWriter's DateTime overload, so its byte layout is
        /// whatever that writer produces.
        /// </summary>
        public bool DeleteRecords(DateTime limit, int timeout)
        {
            try
            {
                //pega o buffer
                base.GetSendBuffer().BeginFrame();
                //coloca o status
                ((FrameWriter)base.GetSendBuffer()).Write((byte)DeviceCommand.DeleteRecordsCommand);
                //coloca a orelha
                ((FrameWriter)base.GetSendBuffer()).Write(base.NextSequence());
                //envia a data
                ((FrameWriter)base.GetSendBuffer()).Write(limit);
                //manda os bts ate o final
                base.GetSendBuffer().EndFrame();
                //checa
                if (!base.TryExchange(timeout))
                    throw new Exception(StringTable.mw());
                //successo
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region not implemented

        /// <summary>
        /// From here to the end of the class, members only return fixed values or discard input;
        /// none builds a frame or calls TryExchange.
        /// </summary>
        [Obsolete]
        public bool LegacyReadStatus(ref BatteryLevel level, int timeout)
        {
            return false;
        }

        /// <summary>
        /// The getter always yields null and the setter ignores the value.
        /// </summary>
        [Obsolete]
        public UsbCallback LegacyTransport
        {
            get { return null; }
            set { }
        }

        [Obsolete]
        public uint Timeout2()
        {
            return 0;
        }

        [Obsolete]
        public uint LegacyByteCount()
        {
            return 0;
        }

        [Obsolete]
        public bool LegacyExchangeBytes(byte[] sendData, int sendOffset, int sendCount, ref byte[] receiveData, int receiveOffset, int receiveCount, int timeout)
        {
            return false;
        }

        [Obsolete]
        public bool LegacySendBlock(uint address, byte[] data, int offset, ushort length, int timeout)
        {
            return false;
        }

        [Obsolete]
        public bool LegacySendBlockWithState(uint address, byte[] data, int offset, ushort length, int timeout, ref ProgressTracker progress)
        {
            return false;
        }

        [Obsolete]
        public bool LegacyReceiveBlock(uint address, ref byte[] data, int offset, ushort length, int timeout)
        {
            return false;
        }

        [Obsolete]
        public bool LegacyReceiveBlockWithState(uint address, ref byte[] data, int offset, ushort length, int timeout, ref ProgressTracker progress)
        {
            return false;
        }

        [Obsolete]
        public bool LegacySendFrame(ushort code, byte[] data, byte flags, int length, int timeout)
        {
            return false;
        }

        [Obsolete]
        public bool LegacySendFrameAlt(ushort code, byte[] data, byte flags, int length, int timeout)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Reports success without doing anything.
        /// </summary>
        [Obsolete]
        public bool LegacyNotify(Priority priority, Reserved reserved, int timeout)
        {
            return true;
        }
        /// <summary>
        /// Always succeeds with flag false.
        /// </summary>
        [Obsolete]
        public bool LegacyGetFlag(out bool flag, int timeout)
        {
            flag = false;
            return true;
        }
        [Obsolete]
        public bool LegacyNotifyCode(Priority priority, uint code, int timeout)
        {
            return false;
        }
        [Obsolete]
        public bool LegacyDispatch(string name, int timeout)
        {
            return false;
        }
        /// <summary>
        /// Unlike the other flag stubs, this one reports flag true.
        /// </summary>
        [Obsolete]
        public bool LegacyGetFlagByName(string name, out bool flag, int timeout)
        {
            flag = true;
            return true;
        }
        [Obsolete]
        public bool LegacyGetFlagAlt(out bool flag, int timeout)
        {
            flag = false;
            return true;
        }

        /// <summary>
        /// Fails without changing word.
        /// </summary>
        [Obsolete]
        public bool LegacySetWord(ref ushort word, int timeout)
        {
            return false;

        }

        [Obsolete]
        public bool LegacySetWordAlt(ref ushort word, int timeout)
        {
            return false;
        }

        [Obsolete]
        public bool LegacyAcknowledge(int timeout)
        {
            return false;
        }
   
    }
}
