/*
 * Named constants for the packet fields handled by CDataTransferProtocol and for the codes carried
 * inside packets. They cover protocol types for prefix byte 2, command words for bytes 3 and 4,
 * status codes for byte 9, and groups of event, error, test and state codes. Each group is a class
 * holding only constants, used as ClassName.Member.
 */
namespace DataTransferProtocol
{
    /// <summary>
    /// Written into prefix byte 2 through ProtocolTypeToSend; CClientCommand uses InterfaceControl
    /// for all of its commands.
    /// </summary>
    class CProtocolType
    {
        public const byte FTP = 1;        
        public const byte InterfaceEvent = 2;
        public const byte InterfaceControl = 3;
        public const byte Commcenter = 4;        
    }
   
    public class CServerInterfaceType
    {
        public const int Event = 1;
        public const int Command = 2;
    }
    /// <summary>
    /// Command words passed to Send; CClientCommand sends Authentic before each Ping or Stop.
    /// </summary>
    class CGenericCommand
    {
        public const ushort EndSession = 1;
        public const ushort Response = 2;
        public const ushort Authentic = 3;
    }
    /// <summary>
    /// FTP commands use the 100s, interface events the 500s and interface commands the 600s.
    /// ConfirmProgram and the comm-center commands both fall in the 200s.
    /// </summary>
    class CFTPCommand
    {
        public const ushort CreateFile = 101;
        public const ushort WriteData = 102;
        public const ushort CloseFile = 103;
    }
    class CEventCommand
    {
        public const ushort ConfirmProgram = 201;
    }
    class CInterfaceEvent
    {
        public const ushort StartEventTransfer = 501;
        public const ushort InterfaceEvent = 502;
    }
    class CInterfaceCommand
    {
        public const ushort Ping = 601;
        public const ushort Stop = 602;
    }
    class CCommCenterCommand
    {
        public const ushort ReadIdentifier = 203;
        public const ushort GetInterface = 204;
        public const ushort FreeInterface = 205;
        public const ushort CancelCommand = 208;
        public const ushort StartTest = 209;
        public const ushort Continue = 210;        
        public const ushort CloseInterface = 214;
        public const ushort OpenInterface = 215;
        public const ushort StartReaderIdentifier = 216;
        public const ushort ReaderIdentifier = 217;
    }
    /// <summary>
    /// Values for the status byte. Receive sets OK, InvalidLength, InvalidCRC, Timeout,
    /// MaxDataLength or InvalidVersionProtocol locally, and any of these values may also arrive
    /// from the peer.
    /// </summary>
    class CDTPStatus
    {
        public const byte OK = 0;
        public const byte InvalidVersionProtocol = 1;
        public const byte InvalidCMDType = 2;
        public const byte InvalidCMD = 3;
        public const byte InvalidVersionCMD = 4;
        public const byte InvalidSequence = 5;
        public const byte InvalidLength = 6;        
        public const byte InvalidLengthDataCMD = 7;
        public const byte InvalidCRC = 8;
        public const byte Timeout = 9;
        public const byte AuthenticationFailed = 10;
        public const byte MaxDataLength = 11;
        public const byte ExecutionCMD = 12;
    }
    /// <summary>
    /// The first three codes share the values 101 to 103 with CFTPCommand, so a value alone does
    /// not tell which group it belongs to.
    /// </summary>
    class CErrorFTP
    {
        public const ushort CreateFile = 101;
        public const ushort WriteFile = 102;
        public const ushort CreateFileXML = 103;
        public const ushort WriteFileXML = 104;
        public const ushort Decompress = 105;
    }
    class CErroEvent
    {
        public const ushort SqlProgramError = 201;
    }
    /// <summary>
    /// Both derived classes inherit these base constants, so CIEVDownloadXML.StartTransaction and
    /// CIEVExportProgram.StartTransaction both resolve to 1. The derived codes 10 to 15 do not
    /// overlap them.
    /// </summary>
    class CCustomIEV
    {
        public const byte StartTransaction = 1;
        public const byte EndTransaction = 2;                
    }
    class CIEVDownloadXML : CCustomIEV
    {
        public const byte CreateFile = 10;
        public const byte WriteFile = 11;
        public const byte CloseFile = 12;        
    }
    class CIEVExportProgram : CCustomIEV
    {
        public const byte BeginSendFile = 13;
        public const byte SendFile = 14;
        public const byte EndSendFile = 15;                
    }    
    /// <summary>
    /// DownloadStatus is 0 and the next code is 2; no member uses 1.
    /// </summary>
    class CIEVCommCenter
    {
        public const byte DownloadStatus = 0;        
        public const byte DownloadHistoric = 2;
        public const byte Statistic = 3;
        public const byte IdentifierReaded = 4;
        public const byte DownloadTransaction = 5;                        
        public const byte StatusTest = 6;
        public const byte ClockUpdate = 7;
        public const byte BatteryLevel = 8;
        public const byte ReaderIdentification = 9;
        public const byte TransactionTest = 10;
    }
    class CServiceType
    {
        public const byte Generic = 1;        
    }
    class CConnectionStatus
    {
        public const byte Connected = 1;
        public const byte Connecting = 2;
        public const byte Disconnected = 3;
        public const byte NoReply = 4;
        public const byte ConfigUpdate = 5;
    }
    class CReaderTestCode
    {
        public const byte Communication = 0;
        public const byte ValidateInternalCode = 1;
        public const byte ClockUpdate = 2;
        public const byte ClockTest = 3;
        public const byte MemoryTest = 4;
        public const byte Program = 5;
        public const byte ReadMasterIdentifier = 6;
        public const byte ReadPatrolOfficerIdentifier = 7;
        public const byte ReadEmployeeIdentifier = 8;
        public const byte ReadCheckPoint = 9;
        public const byte BatteryTest = 10;
        public const byte BatteryTestAgain = 11;
    }
    public class CReaderTestStatus
    {
        public const byte Starting = 0;
        public const byte Complete = 1;
        public const byte Ok = 2;
        public const byte Fail = 3;
        public const byte Canceled = 4;
        public const byte Ignored = 5;
        public const byte Running = 6;
        public const byte Waiting = 7;
    }
    /// <summary>
    /// Unknown takes 255, the largest byte value, apart from the other states, which run from 0 to
    /// 16 with no member for 11 or 12.
    /// </summary>
    public class CCommCenterStatus
    {
        public const byte ReadyToDownload = 0;
        public const byte ConnectedStartingDownload = 1;
        public const byte ReceivingData = 2;
        public const byte ProcessingDataReceived = 3;
        public const byte ReceivingModemCall = 4;
        public const byte EstabilishingCommunication = 5;
        public const byte StartingHandshake = 6;
        public const byte Inactive = 7;
        public const byte StartingInterface = 8;
        public const byte PreparingNextDownload = 9;
        public const byte SendingData = 10;
        public const byte Suspended = 13;
        public const byte ProcessingDownloadReceived = 14;
        public const byte Desconnected = 15;
        public const byte ErrorState = 16;
        public const byte Unknown = 255;
    }    
}
