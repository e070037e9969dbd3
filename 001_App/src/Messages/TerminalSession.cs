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
        public ItemProvider ItemCallback;
        public delegate ConfigError ListHandler(ConfigStore dictCommands);//下装消息字典
        public ListHandler ListCallback;
        public delegate ConfigError EntryHandler(string type, string name, string value);//写变量
        public EntryHandler EntryCallback;
        public delegate string StringResolver(string name, string space);//读变量
        public StringResolver StringCallback;

        private const byte SessionCode = 0x01;

        #region 属性
        /// <summary>
        /// 读取命令
        /// </summary>
        public Port GetCommand()
        {
            return (Port)base.j();
        }
        public void SetCommand(Port command)
        {
            base.a((ushort)command);
        }
        #endregion

        #region 构造函数
        public TerminalSession()
            : base()
        {
            base.A(Sequence.MasterAsk);
            this.B(SessionCode);
        }
        #endregion

        public void WriteReply(ConfigError reply)
        {
            c((byte)reply);
        }

        public ConfigError ReadReply()
        {
            return (ConfigError)base.w();
        }

        public bool TryExecute(Port command)
        {
            return this.C((ushort)command);
        }

        /// <summary>
        /// Unknown commands go to the base handler. The return value is always true.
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
        private void SendItems()
        {
            if (this.ItemCallback != null)
            {
                WriteRecordSet(ItemCallback(), true);
            }
            else
            {
                WriteReply(ConfigError.TransmitError);
                q();
            }
        }

        private void HandleList()
        {
            if (ListCallback != null)
            {
                WriteReply(ListCallback(ReadRecordSet(true)));
            }
            else
            {
                this.WriteReply(ConfigError.TransmitError);
            }
            q();
        }

        private void HandleEntry()
        {
            if (EntryCallback != null)
            {
                // The three Name() calls read type, name and value in that order. Each argument is
                // evaluated left to right, so the order on the wire is kept.
                WriteReply(EntryCallback(((IRemoteSink)this).Name(), ((IRemoteSink)this).Name(), ((IRemoteSink)this).Name()));
            }
            else
            {
                WriteReply(ConfigError.TransmitError);
            }
            q();
        }


        /// <summary>
        /// 获取变量 - 服务端
        /// </summary>
        private void HandleString()
        {
            if (StringCallback != null)
            {
                string szVarName = ((IRemoteSink)this).Name();
                string szSpace = ((IRemoteSink)this).Name();
                // The reply code goes ahead of the value, so the peer reads the status first and
                // then the string.
                WriteReply(ConfigError.None);
                ((IRemoteSink)this).A(StringCallback(szVarName, szSpace));
            }
            else
            {
                WriteReply(ConfigError.TransmitError);
            }
            q();
        }

        public bool WriteRecordSet(ConfigStore command)
        {
            return WriteRecordSet(command,false);
        }
        /// <summary>
        /// Sends each key/item/value triple. In compressed mode each triple is a reply frame sent
        /// with q(). Otherwise each triple is its own request (command 259), and it stops at the
        /// first answer that is not ConfigError.None. A final empty frame marks the end.
        /// </summary>
        private bool WriteRecordSet(ConfigStore dictCommands,bool isCompressed)
        {
            bool bRet = true;
            string[] keys = dictCommands.A();
            foreach (string key in keys)
            {
                // Stops early on a failed triple or a protocol error. The end marker is then
                // skipped, and a link error is what gets returned.
                if (!bRet) break;
                if (xe() != ProtocolError.Success) break;

                string[] items = dictCommands.B(key);
                foreach (string item in items)
                {
                    if (!bRet) break;
                    if (xe() != ProtocolError.Success) break;

                    if (isCompressed)
                    {
                        WriteReply(ConfigError.None);
                    }
                    else
                    {
                        o();
                    }

                    ((IRemoteSink)this).A(key);
                    ((IRemoteSink)this).A(item);
                    ((IRemoteSink)this).A(dictCommands.a(key, item));

                    if (isCompressed)
                    {
                        q();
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

            if (bRet)
            {
                if (isCompressed)
                {
                    WriteReply(ConfigError.None);
                    q();
                }
                else
                {
                    o();
                    TryExecute((Port)259);
                }
            }

            return xe() == ProtocolError.Success;
        }

        /// <summary>
        /// Reads triples until W() ends, the link errors, or L() is 1 or less. In compressed mode
        /// each triple is acknowledged. A link error clears what was read, so callers never get a
        /// partial set.
        /// </summary>
        private ConfigStore ReadRecordSet(bool isCompressed)
        {
            ConfigStore commands = new ConfigStore();
            commands.a();
            if (xe() == ProtocolError.Success)
            {
                do
                {
                    if (base.I() == Sequence.KeepAsk || ReadReply() == ConfigError.None)
                    {
                        string szType = ((IRemoteSink)this).Name();
                        string szName = ((IRemoteSink)this).Name();
                        string szValue = ((IRemoteSink)this).Name();
                        commands.a(szType, szName, szValue);
                        if (isCompressed)
                        {
                            WriteReply(ConfigError.None);
                            q();
                        }
                    }
                } while (W() && xe() == ProtocolError.Success && L() > 1);
            }
            if (xe() != ProtocolError.Success)
            {
                commands.a();
            }
            return commands;
        }

        /// <summary>
        /// Returns null when the request fails to send. A set that reads but ends with a link error
        /// comes back empty instead.
        /// </summary>
        public ConfigStore ReadRecordSet()
        {
            o();
            ConfigStore commands;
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

            o();
            ((IRemoteSink)this).A(var);
            ((IRemoteSink)this).A(ns);
            // Null means the call failed or the peer did not answer ConfigError.None.
            if (TryExecute((Port)257) && ReadReply() == ConfigError.None)
            {
                retStr = ((IRemoteSink)this).Name();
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
            o();
            ((IRemoteSink)this).A(var);
            ((IRemoteSink)this).A(ns);
            ((IRemoteSink)this).A(val);
            return TryExecute((Port)256) && ReadReply() == ConfigError.None;
        }
    }
}
