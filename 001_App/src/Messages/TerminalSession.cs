/*
 * Runs remote calls over the Connection base in two roles. As a server, ProcessCommand sends
 * incoming commands to four delegate callbacks and answers each one with SendReply. As a client,
 * ReadRecordSet, QueryString, TryWriteEntry and WriteRecordSet fill the buffer, send it with
 * TryExecute under command codes 256 to 259, and read the peer's ConfigError result code. Record
 * sets travel as key, item and value strings, one triple per frame.
 */
using System;
using App.Remote;
using App.Usb;

namespace App.Messages
{
    /// <summary>
    /// 远程调用(Remote Call)
    /// </summary>
    [Obsolete]
    public class TerminalSession : Connection
    {
        /// <summary>
        /// Callbacks that serve remote requests. When one is null, the request is answered with
        /// ConfigError.TransmitError.
        /// </summary>
        public delegate ConfigStore ItemProvider();//读消息字典
        /// <summary>
        /// Provides the set that SendItems streams back to the peer.
        /// </summary>
        public ItemProvider ItemCallback;
        public delegate ConfigError ListHandler(ConfigStore dictCommands);//下装消息字典
        /// <summary>
        /// Receives the set read from the peer; the ConfigError it returns becomes the reply code.
        /// </summary>
        public ListHandler ListCallback;
        public delegate ConfigError EntryHandler(string type, string name, string value);//写变量
        public EntryHandler EntryCallback;
        public delegate string StringResolver(string name, string space);//读变量
        /// <summary>
        /// Its returned string is written after a ConfigError.None reply code.
        /// </summary>
        public StringResolver StringCallback;

        /// <summary>
        /// Passed to SetVersion in the constructor.
        /// </summary>
        private const byte SessionCode = 0x01;

        #region 属性
        /// <summary>
        /// 读取命令
        /// </summary>
        public Port GetCommand()
        {
            // The enum cast does not validate the code, so unknown codes fall through to the
            // default branch of ProcessCommand.
            return (Port)base.CommandCode;
        }
        public void SetCommand(Port command)
        {
            base.CommandCode = (ushort)command;
        }
        #endregion

        #region 构造函数
        public TerminalSession()
            : base()
        {
            // New sessions start as MasterAsk. ReadRecordSet reads triples without checking the
            // reply code only when JobType is KeepAsk.
            base.JobType = Sequence.MasterAsk;
            this.SetVersion(SessionCode);
        }
        #endregion

        public void WriteReply(ConfigError reply)
        {
            // Stores the code as a single byte in the result field.
            SetResultCode((byte)reply);
        }

        public ConfigError ReadReply()
        {
            return (ConfigError)base.GetResultCode();
        }

        public bool TryExecute(Port command)
        {
            return this.SendCommand((ushort)command);
        }

        /// <summary>
        /// Always returns true; in the default branch the base class's result is discarded.
        /// </summary>
        public override bool ProcessCommand()
        {
            switch (GetCommand())
            {
                case Port.Data:
                    {
                        SendItems();
                    }
                    break;
                case Port.Control:
                    {
                        this.HandleList();
                    }
                    break;
                case Port.Backup:
                    {
                        HandleString();
                    }
                    break;
                case Port.Main:
                    {
                        HandleEntry();
                    }
                    break;
                default:
                    base.ProcessCommand();
                    break;
            }
            return true;
        }
        /// <summary>
        /// With a callback, the set goes out in compressed mode: one reply per triple, then a
        /// closing reply. Without one, a single TransmitError reply is sent.
        /// </summary>
        private void SendItems()
        {
            if (this.ItemCallback != null)
            {
                WriteRecordSet(ItemCallback(), true);
            }
            else
            {
                WriteReply(ConfigError.TransmitError);
                SendReply();
            }
        }

        private void HandleList()
        {
            if (ListCallback != null)
            {
                // Reads the peer's triples first, acknowledging each, and then hands the finished
                // set to the callback.
                WriteReply(ListCallback(ReadRecordSet(true)));
            }
            else
            {
                this.WriteReply(ConfigError.TransmitError);
            }
            SendReply();
        }

        private void HandleEntry()
        {
            if (EntryCallback != null)
            {
                // C# evaluates arguments left to right, so the three strings are read in type,
                // name, value order.
                WriteReply(EntryCallback(((IRemoteSink)this).ReadString(), ((IRemoteSink)this).ReadString(), ((IRemoteSink)this).ReadString()));
            }
            else
            {
                WriteReply(ConfigError.TransmitError);
            }
            SendReply();
        }


        /// <summary>
        /// 获取变量 - 服务端
        /// </summary>
        private void HandleString()
        {
            if (StringCallback != null)
            {
                // Name first, then namespace; the client's QueryString writes them in the same
                // order.
                string szVarName = ((IRemoteSink)this).ReadString();
                string szSpace = ((IRemoteSink)this).ReadString();
                // The success code is set before the callback runs, so the reply reports None
                // whatever the callback returns.
                WriteReply(ConfigError.None);
                ((IRemoteSink)this).Write(StringCallback(szVarName, szSpace));
            }
            else
            {
                WriteReply(ConfigError.TransmitError);
            }
            SendReply();
        }

        public bool WriteRecordSet(ConfigStore command)
        {
            // The public form uses request mode, sending one command 259 per triple.
            return WriteRecordSet(command,false);
        }
        /// <summary>
        /// Sends each key/item/value triple. In compressed mode each triple is a reply frame sent
        /// with SendReply(). Otherwise each triple is its own request (command 259), and it stops at the
        /// first answer that is not ConfigError.None. A final empty frame marks the end.
        /// </summary>
        private bool WriteRecordSet(ConfigStore dictCommands,bool isCompressed)
        {
            bool bRet = true;
            string[] keys = dictCommands.GetKeys();
            foreach (string key in keys)
            {
                if (!bRet) break;
                // Checked before every triple, so a link failure stops sending at once.
                if (Error != ProtocolError.Success) break;

                string[] items = dictCommands.GetItems(key);
                foreach (string item in items)
                {
                    if (!bRet) break;
                    if (Error != ProtocolError.Success) break;

                    if (isCompressed)
                    {
                        WriteReply(ConfigError.None);
                    }
                    else
                    {
                        // Clears the buffer so that each request carries exactly one triple.
                        ResetBuffer();
                    }

                    ((IRemoteSink)this).Write(key);
                    ((IRemoteSink)this).Write(item);
                    ((IRemoteSink)this).Write(dictCommands.GetValue(key, item));

                    if (isCompressed)
                    {
                        SendReply();
                    }
                    else
                    {
                        if (TryExecute((Port)259))
                        {
                            bRet = ReadReply() == ConfigError.None;
                        }
                        else
                        {
                            bRet = false;
                        }
                    }
                }
            }

            // The closing frame is sent only when every triple was accepted.
            if (bRet)
            {
                if (isCompressed)
                {
                    WriteReply(ConfigError.None);
                    SendReply();
                }
                else
                {
                    ResetBuffer();
                    TryExecute((Port)259);
                }
            }

            // The result reports the link state in Error only.
            return Error == ProtocolError.Success;
        }

        /// <summary>
        /// Reads triples until Receive() ends, the link errors, or GetLength() is 1 or less. In compressed mode
        /// each triple is acknowledged. A link error clears what was read, so callers never get a
        /// partial set.
        /// </summary>
        private ConfigStore ReadRecordSet(bool isCompressed)
        {
            ConfigStore commands = new ConfigStore();
            commands.Clear();
            if (Error == ProtocolError.Success)
            {
                // The first pass uses the frame that has already been received. Frames whose reply
                // code is not None are skipped, and the loop goes on.
                do
                {
                    if (base.JobType == Sequence.KeepAsk || ReadReply() == ConfigError.None)
                    {
                        string szType = ((IRemoteSink)this).ReadString();
                        string szName = ((IRemoteSink)this).ReadString();
                        string szValue = ((IRemoteSink)this).ReadString();
                        commands.Add(szType, szName, szValue);
                        if (isCompressed)
                        {
                            WriteReply(ConfigError.None);
                            SendReply();
                        }
                    }
                } while (Receive() && Error == ProtocolError.Success && GetLength() > 1);
            }
            if (Error != ProtocolError.Success)
            {
                commands.Clear();
            }
            return commands;
        }

        public ConfigStore ReadRecordSet()
        {
            ResetBuffer();
            ConfigStore commands;
            // Sends command 258 with an empty buffer. The result is null when sending fails, and
            // an empty set when the link fails during reading.
            if (TryExecute((Port)258))
            {
                commands = ReadRecordSet(false);
            }
            else
            {
                commands = null;
            }
            return commands;
        }
        /// <summary>
        /// 读变量
        /// </summary>
        /// <param name="var">变量名</param>
        /// <param name="ns">命名空间</param>
        /// <returns></returns>
        public string QueryString(string var, string ns)
        {
            string retStr = null;

            ResetBuffer();
            ((IRemoteSink)this).Write(var);
            ((IRemoteSink)this).Write(ns);
            // Null means the call failed or the peer did not answer ConfigError.None.
            if (TryExecute((Port)257) && ReadReply() == ConfigError.None)
            {
                retStr = ((IRemoteSink)this).ReadString();
            }

            return retStr;
        }
        /// <summary>
        /// 写变量
        /// </summary>
        /// <param name="var">变量名</param>
        /// <param name="ns">命名空间</param>
        /// <param name="val">被写入的值</param>
        /// <returns></returns>
        public bool TryWriteEntry(string var, string ns, string val)
        {
            ResetBuffer();
            ((IRemoteSink)this).Write(var);
            ((IRemoteSink)this).Write(ns);
            ((IRemoteSink)this).Write(val);
            // True only when command 256 is sent and the peer answers ConfigError.None.
            return TryExecute((Port)256) && ReadReply() == ConfigError.None;
        }
    }
}
