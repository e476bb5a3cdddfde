using Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK
{
    /// <summary>
    /// DSComm の戻り値。値は CommErr と同じ。
    /// </summary>
    public enum ErrorInfo
    {
        /// <summary>ERR_APPLICATION</summary>
        MethodExecFailed = CommErr.ERR_APPLICATION,
        /// <summary>ERR_PARAM</summary>
        InvalidParameter = CommErr.ERR_PARAM,
        /// <summary>ERR_NONCOMPLIANT_METHODS</summary>
        NotSupported = CommErr.ERR_NONCOMPLIANT_METHODS,
        /// <summary>ERR_COMMUNICATION</summary>
        DriverInternalFailure = CommErr.ERR_COMMUNICATION,
    }

    /// <summary>
    /// Function クラスの戻り値。値は CommErr と同じ。
    /// </summary>
    internal static class ErrInfo
    {
        internal const int Normal = CommErr.OK;
        internal const int ErrCommonBadArgument = CommErr.ERR_APPLICATION;
        internal const int ErrAppFileReadBadParam = CommErr.ERR_PARAM;
        internal const int ErrEthCmdFormat = CommErr.ERR_COMMUNICATION;
    }

    /// <summary>
    /// Communication の戻り値。値は CommErr と同じ。
    /// </summary>
    internal enum SENSOR_ERROR_LIST
    {
        SENSOR_OK = CommErr.OK,
        SENSOR_NG = CommErr.ERR_PARAM,
        SENSOR_NG_BUSY = CommErr.ERR_APPLICATION,
        SENSOR_CANNOT_CONNECT = CommErr.ERR_CONNECT,
        SENSOR_CANNOT_RECEIVE = CommErr.ERR_COMMUNICATION,
        SENSOR_TIMEOUT = CommErr.ERR_TIME_OUT,
        SENSOR_SAMPLING_MODE = CommErr.ERR_RUN_MODE,
    }
}
