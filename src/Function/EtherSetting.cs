/*
 * Reads and writes unit parameters through the model's comm link. Each call addresses memory ID
 * 0xC000 plus the data number, with an exec ID built from the unit number in the upper byte plus
 * GokiNo. Values travel as eight ASCII hex digits: reads parse them from reply offset 12, writes
 * format them with X8, and the int and uint overloads differ only in how those digits map to
 * numbers. A write uses the plain SendRecv, or the overload given an extra true argument when
 * noSync is set.
 */
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using System;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.Function
{
    /// <summary>
    /// 設定系通信API
    /// </summary>
    internal class EtherSetting
    {
        /// <summary>
        /// Assigned only by the constructor, which rejects null.
        /// </summary>
        private SensorModel model;

        /// <summary>
        /// Receive buffer replaced by each exchange; reads parse their value out of it.
        /// </summary>
        private byte[] recvData = new byte[1000];

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="model"></param>
        internal EtherSetting(SensorModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this.model = model;
        }

        #region "設定値取得変更"

        /// <summary>
        /// 機器パラメータ取得
        /// </summary>
        /// <param name="unitNo"></param>
        /// <param name="dataNo"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal int GetUnitParameter(int unitNo, int dataNo, out int data)
        {
            data = 0;
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // For example, dataNo 0x10 gives memID 0xC010, and unitNo 1 with GokiNo 0 gives execID
            // 0x100.
            int memID = 0xC000 + dataNo;
            int execID = (unitNo << 8) + this.model.comm.GokiNo;
            int dataType = (int)DataType.WORD1;
            int ret = this.model.comm.SendRecv(
              this.model.commId.CmdReadParameter,
              memID,
              execID,
              dataType,
              out this.recvData);


            // Eight hex characters from reply offset 12 are parsed, and "FFFFFFFF" yields -1 here;
            // a shorter reply or non-hex text throws instead of returning an error code.
            if (ret == ErrInfo.Normal)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                //this.model.comm.SensorSettingEtherを参照してASCIIで数値変換
                data = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(this.recvData, 12, 8), 16);
            }

            return ret;
        }

        /// <summary>
        /// 機器パラメータ取得(uint)
        /// </summary>
        /// <param name="unitNo"></param>
        /// <param name="dataNo"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal int GetUnitParameter(int unitNo, int dataNo, out UInt32 data)
        {
            data = 0;
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int memID = 0xC000 + dataNo;
            int execID = (unitNo << 8) + this.model.comm.GokiNo;
            int dataType = (int)DataType.WORD1;
            int ret = this.model.comm.SendRecv(
              this.model.commId.CmdReadParameter,
              memID,
              execID,
              dataType,
              out this.recvData);


            // Same read as the int overload, except that "FFFFFFFF" yields 4294967295.
            if (ret == ErrInfo.Normal)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                //this.model.comm.SensorSettingEtherを参照してASCIIで数値変換
                data = Convert.ToUInt32(System.Text.Encoding.ASCII.GetString(this.recvData, 12, 8), 16);
            }

            return ret;
        }

        /// <summary>
        /// 機器パラメータ設定
        /// </summary>
        /// <param name="unitNo"></param>
        /// <param name="dataNo"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal int SetUnitParameter(int unitNo, int dataNo, int data)
        {
            // Writes synchronously by default.
            return SetUnitParameter(unitNo, dataNo, data, false);
        }

        /// <summary>
        /// 機器パラメータ設定
        /// </summary>
        /// <param name="unitNo"></param>
        /// <param name="dataNo"></param>
        /// <param name="data">設定値</param>
        /// <param name="noSync">アシンクが有効か</param>
        /// <returns></returns>
        internal int SetUnitParameter(int unitNo, int dataNo, int data, bool noSync)
        {
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int ret = ErrInfo.Normal;
            int memID = 0xC000 + dataNo;
            int execID = (unitNo << 8) + this.model.comm.GokiNo;
            int dataType = (int)DataType.WORD1;
            // data is written as eight uppercase hex digits: 500 becomes "000001F4" and -1 becomes
            // "FFFFFFFF".
            byte[] paramData = System.Text.Encoding.ASCII.GetBytes(String.Format("{0:X8}", data));
            // noSync selects the SendRecv overload with the extra true argument; otherwise the
            // plain overload is used.
            if (noSync)
            {
                //アシンク
                ret = this.model.comm.SendRecv(
                 this.model.commId.CmdWriteParameter,
                 memID,
                 execID,
                 dataType,
                 paramData,
                 out this.recvData,
                 true);
            }
            else
            {
                ret = this.model.comm.SendRecv(
                 this.model.commId.CmdWriteParameter,
                 memID,
                 execID,
                 dataType,
                 paramData,
                 out this.recvData);
            }

            return ret;
        }

        /// <summary>
        /// 機器パラメータ設定(uint)
        /// </summary>
        /// <param name="unitNo"></param>
        /// <param name="dataNo"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal int SetUnitParameter(int unitNo, int dataNo, UInt32 data)
        {
            // Because data is UInt32, this call resolves to the uint overload below, not the int
            // one.
            return SetUnitParameter(unitNo, dataNo, data, false);
        }

        /// <summary>
        /// 機器パラメータ設定(uint)
        /// </summary>
        /// <param name="unitNo"></param>
        /// <param name="dataNo"></param>
        /// <param name="data">設定値</param>
        /// <param name="noSync">アシンクが有効か</param>
        /// <returns></returns>
        internal int SetUnitParameter(int unitNo, int dataNo, UInt32 data, bool noSync)
        {
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int ret = ErrInfo.Normal;
            int memID = 0xC000 + dataNo;
            int execID = (unitNo << 8) + this.model.comm.GokiNo;
            int dataType = (int)DataType.WORD1;
            // 4294967295 formats as "FFFFFFFF", the same text the int overload sends for -1.
            byte[] paramData = System.Text.Encoding.ASCII.GetBytes(String.Format("{0:X8}", data));
            if (noSync)
            {
                //アシンク
                ret = this.model.comm.SendRecv(
                 this.model.commId.CmdWriteParameter,
                 memID,
                 execID,
                 dataType,
                 paramData,
                 out this.recvData,
                 true);
            }
            else
            {
                ret = this.model.comm.SendRecv(
                 this.model.commId.CmdWriteParameter,
                 memID,
                 execID,
                 dataType,
                 paramData,
                 out this.recvData);
            }
            return ret;
        }


        #endregion "設定値取得変更"
    }
}
