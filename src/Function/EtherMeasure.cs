/*
 * Reads two timing values from the sensor over the model's comm link. Each uses a variable read
 * with its own command code, and the value is parsed from the first eight ASCII hex characters of
 * the reply.
 */
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using System;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.Function
{
    /// <summary>
    /// I/O状態取得・設定関連API
    /// </summary>
    internal class EtherMeasure
    {
        /// <summary>
        /// Assigned only by the constructor, which rejects null.
        /// </summary>
        private SensorModel model;

        /// <summary>
        /// Replaced by each exchange; values are parsed out of it and never returned directly.
        /// </summary>
        private byte[] recvData = new byte[1000];

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="model"></param>
        internal EtherMeasure(SensorModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this.model = model;
        }

        #region "データ取得系"

        /// <summary>
        /// 計測基本周期取得
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal int GetMeasureBaseCycle(out int value)
        {
            // value is 0 on every non-Normal return.
            value = 0;
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Variable read 0x81 with readCount 2 and no payload.
            byte cmdVariable = 0x81;
            int dataNo = 0;
            byte dataType = 0x00;
            int readCount = 2;
            byte[] sendData = new byte[0];
            int ret = this.model.comm.SendRecv(
                 this.model.commId.CmdReadVariable,
                 cmdVariable,
                 dataNo,
                 dataType,
                 readCount,
                 sendData,
                 out this.recvData);

            // The first eight reply bytes are parsed as hex: "000001F4" gives 500 and "FFFFFFFF"
            // gives -1. A reply shorter than eight bytes, or one with non-hex characters, throws
            // instead of returning an error code.
            if (ret == ErrInfo.Normal)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                //this.model.comm.SensorSettingEtherを参照してASCIIで数値変換
                value = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(this.recvData, 0, 8), 16);
            }

            return ret;
        }

        /// <summary>
        /// 計測周期取得
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal int GetMeasureCycle(out int value)
        {
            value = 0;
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Same exchange and parsing as GetMeasureBaseCycle, but with command code 0x83.
            byte cmdVariable = 0x83;
            int dataNo = 0;
            byte dataType = 0x00;
            int readCount = 2;
            byte[] sendData = new byte[0];
            int ret = this.model.comm.SendRecv(
                 this.model.commId.CmdReadVariable,
                 cmdVariable,
                 dataNo,
                 dataType,
                 readCount,
                 sendData,
                 out this.recvData);

            if (ret == ErrInfo.Normal)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                //this.model.comm.SensorSettingEtherを参照してASCIIで数値変換
                value = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(this.recvData, 0, 8), 16);
            }

            return ret;
        }

        #endregion "データ取得系"
    }
}
