/*
 * Sends one-shot action commands to the sensor as short ASCII strings without protocol framing.
 * Each action builds its command text and passes it to SendRecevNoProtocol, which returns Normal
 * only when the send succeeds and CheckRecvOK accepts the reply.
 */
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using System;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.Function
{
    /// <summary>
    /// 計測制御側通信API
    /// </summary>
    internal class EtherSensingCtrl
    {
        /// <summary>
        /// Assigned only by the constructor, which rejects null; holds no receive buffer because
        /// these actions only check an acknowledgement.
        /// </summary>
        private SensorModel model;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="model"></param>
        internal EtherSensingCtrl(SensorModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this.model = model;
        }

        #region "アクション実行"

        /// <summary>
        /// ゼロリセットオンオフ実行
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="task"></param>
        /// <returns></returns>
        internal int ZeroReset(Int32 flag, Int32 task)
        {
            string strData = string.Empty;
            // flag 1 sends ZR, and any other value, such as 0 or 2, sends ZC; for example, flag 1
            // and task 0 give "ZR 0".
            if (flag == 1)
            {
                // ゼロリセットオン実行
                strData = String.Format("ZR {0}", task);
            }
            else
            {
                // ゼロリセットオフ実行
                strData = String.Format("ZC {0}", task);
            }

            return SendRecevNoProtocol(strData);
        }

        /// <summary>
        /// タイミング実行
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        internal int Timing(Int32 flag)
        {
            // flag is sent unchanged, followed by a fixed 0: flag 1 gives "TM 1 0".
            string strData = String.Format("TM {0} 0", flag);

            return SendRecevNoProtocol(strData);
        }

        /// <summary>
        /// リセット実行
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        internal int Reset(Int32 flag)
        {
            // Same layout as Timing: flag 0 gives "RT 0 0".
            string strData = String.Format("RT {0} 0", flag);

            return SendRecevNoProtocol(strData);
        }

        /// <summary>
        /// 内部メモリクリア実行
        /// </summary>
        /// <returns></returns>
        internal int ClearMemory()
        {
            // Same "LC" text that EtherLogging.ClearInternalLogData sends.
            string strData = "LC";

            return SendRecevNoProtocol(strData);
        }

        /// <summary>
        /// 簡易緊急停止
        /// </summary>
        /// <returns></returns>
        internal int TurnOffLight(Int32 flag)
        {
            // flag goes into the first field, for example "LD 1 0".
            string strData = String.Format("LD {0} 0", flag);

            return SendRecevNoProtocol(strData);
        }

        /// <summary>
        /// 校正実行
        /// </summary>
        /// <returns></returns>
        internal int CalibrateSensor()
        {
            string strData = "CA 0";

            return SendRecevNoProtocol(strData);
        }

        #endregion "アクション実行"

        /// <summary>
        /// プロトコルを使用しない送受信
        /// </summary>
        /// <param name="sendData"></param>
        /// <returns></returns>
        private int SendRecevNoProtocol(string sendData)
        {
            // A missing comm object is reported as ErrCommonBadArgument before any text is
            // encoded.
            if (this.model == null || this.model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            byte[] byteData = System.Text.Encoding.ASCII.GetBytes(sendData);
            int ret = this.model.comm.SendDataNoProtocol(byteData);
            if (ret == ErrInfo.Normal)
            {
                // The reply is checked only after a successful send; a send failure is returned
                // unchanged.
                ret = this.model.comm.CheckRecvOK();
            }

            return ret;
        }
    }
}
