/*
 * Holds the vocabulary shared by the command classes: callback delegate signatures, the command
 * contract, response and result states, and the numeric reply codes. Each command class checks
 * RspStatus for a timeout first, then switches on a ResultCodes constant to choose a ResultStatus.
 */
namespace SharpCGateCommunicator
{
    public delegate void AsyncRspCallBack(CGateRspResult Result);

    public delegate void OneLineRspCallBack(string statusValue);

    public delegate void ResetTimeoutCallBack();

    public delegate void RspCallBack();

    public enum CGateCmdSyncType
    {
        Sync = 0,
        ASync = 1,
    }

    public interface ICGateCommand
    {
        string ErrorString { get; }
        ushort RetryTimes { get; set; }
        bool SyncExecute();
        bool ASyncExecute();
    }

    public enum ResultStatus
    {
        Succ = 0,
        Failed = 1,
        InvalidRsp = 2,
        Timeout = 3,
    }

    public enum RspStatus
    {
        WaitForRsp = 0,
        RspReady = 1,
        Timeout = 2,
    }

    public enum UnrecoverableConnectionErrorType
    {
        SocketUnrecoverableError = 0,
        NoRspFromCGate = 1,
    }

    public enum RspCodeEnum
    {
        InvalidRsp = -1,
        ParameterOnReturnedWithDataItemIncorrect = 102,
        OK = 200,
        ParameterIsDisplayed = 300,
        ParameterIsObtained = 315,
        DBXmlReturned = 344,
        DBContentsXML = 347,
        ParameterValueNotSet = 462,
    }

    /// <summary>
    /// These constants serve as switch case labels in the command classes, so they must stay const.
    /// UndefinedCode is -1, the same value as RspCodeEnum.InvalidRsp, and the commands map it to
    /// ResultStatus.InvalidRsp.
    /// </summary>
    public static class ResultCodes
    {
        public const int UndefinedCode = -1;
        public const int Code121 = 121;
        public const int Code122 = 122;
        public const int Code200 = 200;
        public const int Code301 = 301;
    }
}
