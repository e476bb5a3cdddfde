/*
 * Fetches measurement results from the sensor over the model's comm link. Waveform and raw image
 * data come from variable reads that carry the area number in the upper byte of the data number
 * and expect a reply size that depends on isHighPixel; each reply is copied into a fresh array.
 * Measured and judgement values come from ASCII commands sent without protocol framing. Their text
 * replies are checked for an ER prefix and a minimum length, then parsed into a four-element
 * array.
 */
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using System;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.Function
{
    /// <summary>
    /// 計測制御側通信API
    /// </summary>
    internal class EtherSensing
    {
        /// <summary>
        /// Assigned only by the constructor, which rejects null.
        /// </summary>
        private SensorModel model;

        /// <summary>
        /// Receive buffer shared by all methods of this instance and replaced by each exchange.
        /// </summary>
        private byte[] recvData = new byte[1000];

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="model"></param>
        internal EtherSensing(SensorModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this.model = model;
        }

        #region "データ取得系"

        /// <summary>
        /// 計測波形データ取得
        /// </summary>
        /// <param name="areaNo"></param>
        /// <param name="waveData"></param>
        /// <returns></returns>
        internal int GetMeasureWaveData(int areaNo, out byte[] waveData)
        {
            // waveData is empty on every early return and failure.
            waveData = new byte[0];
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            byte cmdVariable = 0xF8;
            // The area number goes into the upper byte: area 2 gives 0x200.
            int dataNo = areaNo << 8;
            byte dataType = 0x00;
            int readCount = 1;
            byte[] sendData = new byte[0];
            if (sendData == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }
            // The expected reply size grows from 1189 to 2213 bytes on high-pixel sensors.
            int recvDataSize = 1189;
            if (model.comm.dsComm.isHighPixel)
            {
                recvDataSize = 2213;
            }
            int ret = this.model.comm.SendRecv(
                 this.model.commId.CmdReadVariable,
                 cmdVariable,
                 dataNo,
                 dataType,
                 readCount,
                 sendData,
                 out this.recvData,
                 recvDataSize);

            if (ret == ErrInfo.Normal)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // The reply is copied so the caller's array does not depend on the shared field.
                waveData = new byte[this.recvData.Length];
                if (waveData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                Array.Copy(this.recvData, waveData, waveData.Length);
            }

            return ret;
        }

        /// <summary>
        /// 計測値出力要求
        /// </summary>
        /// <param name="task"></param>
        /// <param name="measureValue"></param>
        /// <returns></returns>
        internal int GetMeasurementValue(int task, out int[] measureValue)
        {
            // measureValue stays empty unless a reply gets as far as parsing.
            measureValue = new int[0];
            if (this.model == null || this.model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // For example, task 1 sends "MS 1".
            string strData = String.Format("MS {0}", task);
            byte[] byteData = System.Text.Encoding.ASCII.GetBytes(strData);
            //受信データ:z0[CR][LF]z1[CR][LF]...zn[CR][LF]
            int ret = this.model.comm.SendDataNoProtocol(byteData);
            if (ret == ErrInfo.Normal)
            {
                ret = this.model.comm.RecvData(
                   out this.recvData);
                if (ret == ErrInfo.Normal)
                {
                    if (this.recvData == null)
                    {
                        return ErrInfo.ErrCommonBadArgument;
                    }

                    //設定値エラー
                    if (this.recvData.Length >= 2 &&
                        'E' == this.recvData[0] && 'R' == this.recvData[1])
                    {
                        // A reply starting with "ER" is returned as ErrAppFileReadBadParam before
                        // any length check.
                        return ErrInfo.ErrAppFileReadBadParam;
                    }

                    // A single-task reply must be at least 12 bytes, and the task 4 reply at least
                    // 48.
                    int recvSize = 12;
                    if (task == 4)
                    {
                        recvSize = 48;
                    }
                    if (this.recvData.Length < recvSize)
                    {
                        return ErrInfo.ErrAppFileReadBadParam;
                    }

                    // The result always has four slots; for a single task only slot task is filled
                    // and the rest stay 0, so task must be 0 to 4 or the index throws.
                    measureValue = new int[4];
                    if (measureValue == null)
                    {
                        return ErrInfo.ErrCommonBadArgument;
                    }
                    Array.Clear(measureValue, 0, measureValue.Length);

                    string tempString = System.Text.Encoding.ASCII.GetString(this.recvData).TrimEnd(new char[] { '\0', '\r', '\n' });
                    if (task == 4)
                    {
                        // Task 4 reads four comma-separated fields into slots 0 to 3; fewer fields
                        // throw IndexOutOfRangeException.
                        string[] recvMeasure = tempString.Split(',');
                        for (int i = 0; i < measureValue.Length; i++)
                        {
                            //無効値
                            if ("-----------".Equals(recvMeasure[i]))
                            {
                                // A field of eleven dashes carries no valid value and is stored as
                                // int.MaxValue; any other field is parsed as a signed decimal.
                                measureValue[i] = int.MaxValue;
                            }
                            else
                            {
                                measureValue[i] = Convert.ToInt32(recvMeasure[i]);
                            }
                        }
                    }
                    else
                    {
                        //無効値
                        if ("-----------".Equals(tempString))
                        {
                            measureValue[task] = int.MaxValue;
                        }
                        else
                        {
                            measureValue[task] = Convert.ToInt32(tempString);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 判定値出力要求
        /// </summary>
        /// <param name="task"></param>
        /// <param name="judgementValue"></param>
        /// <returns></returns>
        internal int GetJudgementValue(int task, out int[] judgementValue)
        {
            judgementValue = new int[0];
            if (this.model == null || this.model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Same flow as GetMeasurementValue using "JG": replies need 2 bytes, or 8 for task 4,
            // and no invalid-value marker is handled, so a dashed field would throw.
            string strData = String.Format("JG {0}", task);
            byte[] byteData = System.Text.Encoding.ASCII.GetBytes(strData);
            int ret = this.model.comm.SendDataNoProtocol(byteData);
            if (ret == ErrInfo.Normal)
            {
                ret = this.model.comm.RecvData(
                   out this.recvData);
                if (ret == ErrInfo.Normal)
                {
                    if (this.recvData == null)
                    {
                        return ErrInfo.ErrCommonBadArgument;
                    }

                    //設定値エラー
                    if (this.recvData.Length >= 2 &&
                        'E' == this.recvData[0] && 'R' == this.recvData[1])
                    {
                        return ErrInfo.ErrAppFileReadBadParam;
                    }

                    int recvSize = 2;
                    if (task == 4)
                    {
                        recvSize = 8;
                    }
                    if (this.recvData.Length < recvSize)
                    {
                        return ErrInfo.ErrAppFileReadBadParam;
                    }

                    // Four slots, filled the same way as measureValue in GetMeasurementValue.
                    judgementValue = new int[4];
                    if (judgementValue == null)
                    {
                        return ErrInfo.ErrCommonBadArgument;
                    }
                    Array.Clear(judgementValue, 0, judgementValue.Length);

                    string tempString = System.Text.Encoding.ASCII.GetString(this.recvData).TrimEnd(new char[] { '\0', '\r', '\n' });
                    if (task == 4)
                    {
                        string[] recvMeasure = tempString.Split(',');
                        for (int i = 0; i < judgementValue.Length; i++)
                        {
                            judgementValue[i] = Convert.ToInt32(recvMeasure[i]);
                        }
                    }
                    else
                    {
                        judgementValue[task] = Convert.ToInt32(tempString);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 未計測データ取得
        /// </summary>
        /// <param name="area"></param>
        /// <param name="waveData"></param>
        /// <returns></returns>
        internal int GetRawImageData(int area, out byte[] waveData)
        {
            waveData = new byte[0];
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            byte cmdVariable = 0xF5;
            // Area number in the upper byte, as in GetMeasureWaveData.
            int dataNo = area << 8;
            byte dataType = 0x00;
            int readCount = 1;
            byte[] sendData = new byte[0];
            if (sendData == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            //レスポンスサイズ（エラーコード付きレスポンス無し．計測なし時は１バイト追加）
            int recvDataSize = 653;

            // High-pixel sensors expect 2189 bytes instead of 653.
            if (model.comm.dsComm.isHighPixel)
            {
                recvDataSize = 2189;
            }
            int ret = this.model.comm.SendRecv(
                 this.model.commId.CmdReadVariable,
                 cmdVariable,
                 dataNo,
                 dataType,
                 readCount,
                 sendData,
                 out this.recvData,
                 recvDataSize);

            if (ret == ErrInfo.Normal)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // The reply is copied out of the shared field, as in GetMeasureWaveData.
                waveData = new byte[this.recvData.Length];
                if (waveData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                Array.Copy(this.recvData, waveData, waveData.Length);
            }

            return ret;
        }

        #endregion "データ取得系"
    }
}
