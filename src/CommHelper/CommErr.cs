namespace Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper
{
    /// <summary>
    /// DLL関数の戻り値定義 
    /// </summary>
    public static class CommErr
    {
        /// <summary>処理成功</summary>
        public const int OK = 0;

        /// <summary>ERR_PARAM不正</summary>
        public const int ERR_PARAM = 17303056;
        /// <summary>ERR_RUN_MODE</summary> 
        public const int ERR_RUN_MODE = 33497604;

        /// <summary>ERR_COMMUNICATION I/O エラー</summary> 
        public const int ERR_COMMUNICATION = 34668800;
        /// <summary>ERR_TIME_OUT タイムアウト</summary>
        public const int ERR_TIME_OUT = 34668801;
        /// <summary>ERR_CONNECT 接続エラー</summary>
        public const int ERR_CONNECT = 34668804;

        /// <summary>ERR_APPLICATION 排他エラー</summary>
        public const int ERR_APPLICATION = 303433730;

        /// <summary>ERR_NONCOMPLIANT_METHODS 非対応メソッド</summary>
        public const int ERR_NONCOMPLIANT_METHODS = 303496961;
    }
}
