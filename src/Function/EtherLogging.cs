/*
 * Drives the sensor's logging over the model's comm link in two styles. Flow data is read either
 * by one blocking variable read, whose size and timeout come from CalcLogDataSizeAndWaitTime, or
 * as a stream. BeginGetFlowData starts the stream by installing a callback and storing the
 * expected size on the comm object, and EndGetFlowData stops it, waits, and clears both.
 * Internal-memory logging is driven by short ASCII commands sent without protocol framing, each
 * acknowledged through CheckRecvOK. Stored internal log data is fetched by GetInternalLogDataSub
 * in chunks of up to 20000 values, after GetInternalLogInfoSub supplies the counts and sensor
 * parameter 0xA0D1 selects ASCII or binary replies.
 */
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using System;
using System.Collections.Generic;


namespace Omron.Evtarel.Modules.DisplacementSensorSDK.Function
{
    /// <summary>
    /// 制御側通信ロギング関連API
    /// </summary>
    internal class EtherLogging
    {
        /// <summary>
        /// Sensor whose comm and commId objects carry every exchange; assigned only by the
        /// constructor, which rejects null.
        /// </summary>
        private SensorModel model;

        /// <summary>
        /// Receive buffer shared by all methods of this instance: each exchange passes it as the
        /// out target, so the comm layer replaces it and the initial 1000-byte array matters only
        /// until the first call.
        /// </summary>
        private byte[] recvData = new byte[1000];

        /// <summary>
        /// Milliseconds that EndGetFlowData sleeps after stopping the stream, set by
        /// BeginGetFlowData; it stays 0 until BeginGetFlowData passes its size check, so calling
        /// EndGetFlowData first does not sleep.
        /// </summary>
        private int stopLogWaitTime;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="model"></param>
        internal EtherLogging(SensorModel model)
        {
            // A null model fails construction at once rather than at the first call.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this.model = model;
        }

        /// <summary>
        /// フローデータ取得
        /// </summary>
        /// <param name="flowData"></param>
        /// <returns></returns>
        internal int GetFlowData(out byte[] flowData)
        {
            // Callers get an empty array, not null, on every early return and on failure.
            flowData = new byte[0];

            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int logSize;
            int waitTime;
            // Reads the logging settings to get the total byte count to expect and the time one
            // logging period needs; any failure there is returned unchanged.
            int status = CalcLogDataSizeAndWaitTime(out logSize, out waitTime);
            if (status != ErrInfo.Normal)
            {
                return status;
            }

            // When the settings give a size of 0 (no logged items or a zero counter), nothing is
            // requested and the call succeeds with the empty array.
            if (logSize <= 0)
            {
                return ErrInfo.Normal;
            }

            // The comm timeout is swapped for the computed wait so that a read lasting a whole
            // logging period does not time out; the saved value is written back after the
            // exchange.
            int oldTimeout = this.model.comm.commTimeOut;
            this.model.comm.commTimeOut = waitTime;
            byte cmdVariable = 0xE1;
            int dataNo = 0;
            byte dataType = 0x00;
            int readCount = 1;
            byte[] sendData = new byte[0];
            // Variable read 0xE1 asks for exactly logSize bytes, the total computed from the
            // logging settings.
            status = this.model.comm.SendRecv(
                 this.model.commId.CmdReadVariable,
                 cmdVariable,
                 dataNo,
                 dataType,
                 readCount,
                 sendData,
                 out this.recvData,
                 logSize);

            if (status == ErrInfo.Normal)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // The result is copied into its own array so the caller's data does not depend on
                // the shared field.
                flowData = new byte[this.recvData.Length];
                Array.Copy(this.recvData, flowData, flowData.Length);
            }

            this.model.comm.commTimeOut = oldTimeout;
            return status;
        }

        /// <summary>
        /// フローデータ取得開始
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        internal int BeginGetFlowData(LoggingDataInnerDelegate method)
        {
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // The previous callback is detached first, so none stays attached if this start fails
            // or the size turns out to be 0.
            this.model.comm.loggingDataMethod = null;

            int logSize;
            int waitTime;
            int status = CalcLogDataSizeAndWaitTime(out logSize, out waitTime);
            if (status != ErrInfo.Normal)
            {
                return status;
            }

            // The expected size is stored on the comm object, where EndGetFlowData later sets it
            // back to 0; a size of 0 returns Normal without sending the start request.
            this.model.comm.logDataSize = logSize;
            if (this.model.comm.logDataSize <= 0)
            {
                return ErrInfo.Normal;
            }

            // Remembered so that EndGetFlowData can sleep this long after the stop request.
            this.stopLogWaitTime = waitTime;
            byte cmdVariable = 0xE2;
            int dataNo = 0;
            byte dataType = 0x00;
            int readCount = 1;
            byte[] sendData = new byte[0];
            // Variable read 0xE2 starts the stream; unlike GetFlowData it passes true instead of a
            // byte count and leaves the comm timeout unchanged.
            status = this.model.comm.SendRecv(
                 this.model.commId.CmdReadVariable,
                 cmdVariable,
                 dataNo,
                 dataType,
                 readCount,
                 sendData,
                 out this.recvData,
                 true);

            if (status == ErrInfo.Normal)
            {
                // The callback is installed only when the start request returns Normal.
                this.model.comm.loggingDataMethod = method;
            }

            return status;
        }

        /// <summary>
        /// フローデータ取得終了
        /// </summary>
        /// <returns></returns>
        internal int EndGetFlowData()
        {
            if (this.model == null || this.model.comm == null || this.model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Exec request 0x59 is addressed with GokiNo narrowed to a byte, so only its low 8
            // bits are sent; for example, 0x102 becomes 0x02.
            byte cmdExec = 0x59;
            byte compNo = (byte)this.model.comm.GokiNo;
            int dataNo = 0;
            byte[] sendData = new byte[0];
            int status = this.model.comm.SendRecv(
                 this.model.commId.CmdExecRequest,
                 cmdExec,
                 compNo,
                 dataNo,
                 sendData,
                 out this.recvData,
                 true);

            if (status == ErrInfo.Normal)
            {
                // On success the callback is detached before the sleep and the stored size is
                // cleared after it; on failure both stay as they were.
                this.model.comm.loggingDataMethod = null;
                System.Threading.Thread.Sleep(this.stopLogWaitTime);
                this.model.comm.logDataSize = 0;
            }

            return status;
        }

        /// <summary>
        /// 内部メモリロギング開始
        /// </summary>
        /// <param name="cycle"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        internal int BeginInternalLogging(int cycle, int count)
        {
            if (this.model == null || this.model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // For example, cycle 10 and count 1000 give "LS 10 1000"; Normal is returned only if
            // the send succeeds and the reply passes CheckRecvOK.
            string strData = String.Format("LS {0} {1}", cycle, count);
            byte[] byteData = System.Text.Encoding.ASCII.GetBytes(strData);
            int status = this.model.comm.SendDataNoProtocol(byteData);
            if (status == ErrInfo.Normal)
            {
                status = this.model.comm.CheckRecvOK();
            }

            return status;
        }

        /// <summary>
        /// 内部メモリロギング終了
        /// </summary>
        /// <returns></returns>
        internal int EndInternalLogging()
        {
            if (this.model == null || this.model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Same send-then-CheckRecvOK pattern as BeginInternalLogging, with the fixed text
            // "LE".
            string strData = "LE";
            byte[] byteData = System.Text.Encoding.ASCII.GetBytes(strData);
            int status = this.model.comm.SendDataNoProtocol(byteData);
            if (status == ErrInfo.Normal)
            {
                status = this.model.comm.CheckRecvOK();
            }

            return status;
        }

        #region "データ取得系"

        /// <summary>
        /// 内部メモリロギングデータ取得
        /// </summary>
        /// <param name="taskNo"></param>
        /// <param name="startNo"></param>
        /// <param name="outputNum"></param>
        /// <param name="data"></param>
        /// <param name="isIntermediate"></param>
        /// <returns></returns>
        internal int GetInternalLogData(int taskNo,
            int startNo,
            int outputNum,
            out int[] data,
            Boolean isIntermediate = false)
        {
            data = new int[0];

            List<int>[] listData = null;
            // Single-output form: labelNo -1 selects the LO/LP commands and whole-log info, and
            // only slot 0 of the result is used.
            int status = GetInternalLogDataSub(taskNo, -1, false, startNo, outputNum, out listData, isIntermediate);

            // When the log count is 0, the sub returns a zero-length array, so data stays empty
            // with a Normal status.
            if (status == ErrInfo.Normal && listData != null && listData.Length > 0)
            {
                data = listData[0].ToArray();
            }

            return status;
        }

        /// <summary>
        /// 内部メモリマルチラベルロギングデータ取得
        /// </summary>
        /// <param name="outNo"></param>
        /// <param name="data"></param>
        /// <param name="isIntermediate"></param>
        /// <returns></returns>
        internal int GetInternalLogData(int outNo,
            out int[][] data,
            Boolean isIntermediate = false)
        {
            data = new int[0][];

            List<int>[] listData = null;
            // Multi-label form reads the whole log (start 0, no output limit) and keeps values
            // under their label markers.
            int status = GetInternalLogDataSub(outNo, -1, true, 0, 0, out listData, isIntermediate);

            if (status == ErrInfo.Normal)
            {
                // On Normal the result always has LABELNO_MAX slots; slots whose label never
                // appeared stay null, and slot 0 also holds any values received before the first
                // label marker.
                data = new int[DSComm.LABELNO_MAX][];
                if (data == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                if (listData != null && listData.Length > 0)
                {
                    for (int i = 0; i < DSComm.LABELNO_MAX; i++)
                    {
                        if (listData[i] != null)
                        {
                            data[i] = listData[i].ToArray();
                        }
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// 内部メモリラベルロギングデータ取得
        /// </summary>
        /// <param name="outNo"></param>
        /// <param name="labelNo"></param>
        /// <param name="startNo"></param>
        /// <param name="outputNum"></param>
        /// <param name="data"></param>
        /// <param name="isIntermediate"></param>
        /// <returns></returns>
        internal int GetInternalLogData(int outNo,
            int labelNo,
            int startNo,
            int outputNum,
            out int[] data,
            Boolean isIntermediate = false)
        {
            data = new int[0];

            List<int>[] listData = null;
            // Label form: a labelNo above 0 fetches info for that label alone, and labelNo 0
            // fetches whole-log info; both use the LG/LQ commands.
            int status = GetInternalLogDataSub(outNo, labelNo, false, startNo, outputNum, out listData, isIntermediate);

            if (status == ErrInfo.Normal && listData != null && listData.Length > 0)
            {
                data = listData[0].ToArray();
            }

            return status;
        }

        /// <summary>
        /// 内部メモリロギングデータ取得サブ
        /// </summary>
        /// <param name="outNo"></param>
        /// <param name="labelNo"></param>
        /// <param name="multiLabelFlag"></param>
        /// <param name="startNo"></param>
        /// <param name="outputNum"></param>
        /// <param name="listData"></param>
        /// <param name="isIntermediate"></param>
        /// <returns></returns>
        private int GetInternalLogDataSub(
            int outNo,
            int labelNo,
            Boolean multiLabelFlag,
            int startNo,
            int outputNum,
            out List<int>[] listData,
            Boolean isIntermediate)
        {
            // listData is empty on every error and when the log holds nothing; otherwise it has
            // one list, or LABELNO_MAX slots when multiLabelFlag is set.
            listData = new List<int>[0];
            int status = ErrInfo.Normal;

            if (this.model == null || this.model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int logStatus;
            int logCount;
            int logLabelCount = 0;
            // labelNo -1 and 0 both query the whole log and so receive the label count; any other
            // value queries that label alone, leaving logLabelCount at 0.
            if (labelNo == -1)
            {
                status = GetInternalLogInfo(out logStatus, out logCount, out logLabelCount);
            }
            else if (labelNo == 0)
            {
                status = GetInternalLogInfo(out logStatus, out logCount, out logLabelCount);
            }
            else
            {
                status = GetInternalLogInfo(labelNo, out logStatus, out logCount);
            }

            if (status != ErrInfo.Normal)
            {
                return status;
            }

            // An empty log ends the read with Normal before any parameter is read or command is
            // sent.
            if (logCount <= 0)
            {
                return ErrInfo.Normal;
            }

            // A positive outputNum turns logCount into an end bound: startNo 100 and outputNum 50
            // read positions 100 to 149, whatever the stored count.
            if (0 < outputNum)
            {
                logCount = startNo + outputNum;
            }

            ushort binaryFlag = 0;
            // Parameter 0xA0D1 selects the reply layout: 0 gives comma-separated ASCII text, and 1
            // gives 4-byte binary values.
            status = this.model.comm.dsComm.GetSensorParameter(0xA0D1, out binaryFlag);
            if (status != ErrInfo.Normal)
            {
                return status;
            }

            // At most 20000 values are requested per command.
            int dataCount = 20000;
            if (multiLabelFlag)
            {
                listData = new List<int>[DSComm.LABELNO_MAX];
            }
            else
            {
                listData = new List<int>[1];
            }

            if (listData == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Only slot 0 is created up front; in multi-label mode the other slots are created
            // when their label marker arrives.
            listData[0] = new List<int>();
            int index = 0;
            int currentNo = startNo;
            // Counts label entries consumed so far and is added to the start position of later
            // requests, so the requested position moves past them while currentNo counts only data
            // values.
            int delLabelCnt = 0;
            while (currentNo < logCount)
            {
                int downDataCount = dataCount;
                int recvSize = 0;
                // Full chunks expect 12 bytes per value, or 4 per value plus 1 in binary, so 20000
                // values give 240000 or 80001 bytes. The final chunk also allows for labels still
                // expected: logCount 25000, currentNo 20000 and 2 labels give 5000 values and
                // (5000 + 2) * 12 = 60024 bytes, or 20009 in binary.
                if (logCount - currentNo < dataCount)
                {
                    //余り
                    downDataCount = logCount - currentNo;
                    recvSize = (downDataCount + logLabelCount) * 12;
                    if (binaryFlag == 1)
                    {
                        recvSize = (downDataCount + logLabelCount) * 4 + 1;
                    }
                }
                else
                {
                    recvSize = downDataCount * 12;
                    if (binaryFlag == 1)
                    {
                        recvSize = downDataCount * 4 + 1;
                    }
                }

                string strData;
                // LO/LP send output, start and count; LG/LQ send the label number first;
                // isIntermediate selects LP/LQ over LO/LG.
                if (labelNo == -1)
                {
                    if (!isIntermediate)
                    {
                        strData = String.Format("LO {0} {1} {2}", outNo, currentNo + delLabelCnt, downDataCount);
                    }
                    else
                    {
                        strData = String.Format("LP {0} {1} {2}", outNo, currentNo + delLabelCnt, downDataCount);
                    }
                }
                else
                {
                    if (!isIntermediate)
                    {
                        strData = String.Format("LG {0} {1} {2} {3}", labelNo, outNo, currentNo + delLabelCnt, downDataCount);
                    }
                    else
                    {
                        strData = String.Format("LQ {0} {1} {2} {3}", labelNo, outNo, currentNo + delLabelCnt, downDataCount);
                    }
                }

                byte[] byteData = System.Text.Encoding.ASCII.GetBytes(strData);
                status = this.model.comm.SendDataNoProtocol(byteData);
                if (status != ErrInfo.Normal)
                {
                    return status;
                }

                // The reply is read with the size computed above as its expected length.
                status = this.model.comm.RecvData(out this.recvData, recvSize);
                if (status != ErrInfo.Normal)
                {
                    return status;
                }

                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                if (binaryFlag == 0)
                {
                    // An ASCII reply shorter than 12 bytes, the width of one value, is rejected as
                    // a format error.
                    if (this.recvData.Length < 12)
                    {
                        return ErrInfo.ErrEthCmdFormat;
                    }

                    char[] delim = new char[] { ',' };
                    // Trailing NULs and CR/LF are stripped before the text is split on commas.
                    string[] recvArray = System.Text.Encoding.ASCII.GetString(this.recvData).TrimEnd(new char[] { '\0', '\r', '\n' }).Split(delim);
                    foreach (string value in recvArray)
                    {
                        // Entries starting with L_ in any case are label markers: in multi-label
                        // mode "L_3" sends later values to slot 2; in every mode a marker lowers
                        // logLabelCount and advances delLabelCnt without advancing currentNo.
                        if (value.StartsWith("L_", true, null))
                        {
                            if (multiLabelFlag)
                            {
                                index = Convert.ToInt32(value.Replace("L_", ""), 10) - 1;
                                listData[index] = new List<int>();
                            }
                            logLabelCount--;
                            delLabelCnt++;
                        }
                        else if (!String.IsNullOrEmpty(value))
                        {
                            // Other non-empty entries are decimal values, with leading spaces
                            // trimmed; each one advances currentNo toward logCount, which ends the
                            // loop.
                            if (multiLabelFlag)
                            {
                                listData[index].Add(Convert.ToInt32(value.TrimStart(' '), 10));
                            }
                            else
                            {
                                listData[0].Add(Convert.ToInt32(value.TrimStart(' '), 10));
                            }
                            currentNo++;
                        }
                    }
                }
                else
                {
                    if (this.recvData.Length < 4)
                    {
                        return ErrInfo.ErrEthCmdFormat;
                    }

                    // The last byte of a binary reply is excluded, and the rest must form whole
                    // 4-byte values; for example, 81 bytes give 20 values.
                    int binLen = this.recvData.Length - 1;
                    if (binLen % 4 != 0)
                    {
                        return ErrInfo.ErrEthCmdFormat;
                    }

                    byte[] temp = new byte[4];
                    for (int n = 0; n < binLen; n += 4)
                    {
                        // A value whose first byte is 126 is a label marker whose label number is
                        // in the other three bytes: 7E 00 00 03 becomes 00 00 00 03, label 3, slot
                        // 2.
                        if (126 == this.recvData[n])
                        {
                            if (multiLabelFlag)
                            {
                                Array.Copy(this.recvData, n, temp, 0, 4);
                                temp[0] = 0;
                                // Values arrive big-endian, so on little-endian hosts the bytes
                                // are reversed before BitConverter reads them.
                                if (BitConverter.IsLittleEndian)
                                {
                                    Array.Reverse(temp);
                                }

                                index = BitConverter.ToInt32(temp, 0) - 1;
                                listData[index] = new List<int>();
                            }
                            logLabelCount--;
                            delLabelCnt++;
                        }
                        else
                        {
                            // Data values are the whole 4 bytes read as a signed big-endian
                            // integer; for example, FF FF FF FE reads as -2.
                            Array.Copy(this.recvData, n, temp, 0, 4);
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(temp);
                            }

                            if (multiLabelFlag)
                            {
                                listData[index].Add(BitConverter.ToInt32(temp, 0));
                            }
                            else
                            {
                                listData[0].Add(BitConverter.ToInt32(temp, 0));
                            }
                            currentNo++;
                        }
                    }
                }
            }

            return status;
        }


        #endregion
        #region "設定系"

        /// <summary>
        /// 内部メモリロギングデータクリア
        /// </summary>
        /// <returns></returns>
        internal int ClearInternalLogData()
        {
            if (this.model == null || this.model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Sends the fixed text "LC", with the same CheckRecvOK acknowledgement as the other
            // logging commands.
            string strData = "LC";
            byte[] byteData = System.Text.Encoding.ASCII.GetBytes(strData);
            int status = this.model.comm.SendDataNoProtocol(byteData);
            if (status == ErrInfo.Normal)
            {
                status = this.model.comm.CheckRecvOK();
            }

            return status;
        }

        /// <summary>
        /// 内部メモリロギングデータ情報取得
        /// </summary>
        /// <param name="status"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        internal int GetInternalLogInfo(
            out int status,
            out int count)
        {
            status = 0;
            count = 0;
            int labelCnt = 0;
            // Counts-only form: the label count from the reply is read but discarded.
            int ret = GetInternalLogInfoSub(-1, out status, out count, out labelCnt);

            return ret;
        }

        /// <summary>
        /// 内部メモリロギングデータ情報取得(マルチラベル)
        /// </summary>
        /// <param name="status"></param>
        /// <param name="count"></param>
        /// <param name="labelCount"></param>
        /// <returns></returns>
        internal int GetInternalLogInfo(
            out int status,
            out int count,
            out int labelCount)
        {
            status = 0;
            count = 0;
            labelCount = 0;
            int ret = GetInternalLogInfoSub(-1, out status, out count, out labelCount);

            return ret;
        }

        /// <summary>
        /// 内部メモリロギングデータ情報取得(単体ラベル)
        /// </summary>
        /// <param name="labelNo"></param>
        /// <param name="status"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        internal int GetInternalLogInfo(
            int labelNo,
            out int status,
            out int count)
        {
            status = 0;
            count = 0;
            int labelCnt = 0;
            int ret = GetInternalLogInfoSub(labelNo, out status, out count, out labelCnt);

            return ret;
        }

        /// <summary>
        /// Sends "LI", or "LI" plus a label number, and parses the space-separated reply; every out
        /// value is 0 on an error return.
        /// </summary>
        private int GetInternalLogInfoSub(int labelNo, out int status, out int count, out int labelCount)
        {
            status = 0;
            count = 0;
            labelCount = 0;

            if (this.model == null || this.model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            string strData;
            if (labelNo == -1)
            {
                strData = "LI";
            }
            else
            {
                strData = String.Format("LI {0}", labelNo);
            }
            byte[] byteData = System.Text.Encoding.ASCII.GetBytes(strData);

            //受信データ:y,z0[CR][LF]z1[CR][LF]...zy[CR][LF]
            //y:0/1計測停止中/計測続行中
            //z0:保存データ数
            //z1:ラベル付きデータ保存数
            int ret = this.model.comm.SendDataNoProtocol(byteData);
            if (ret == ErrInfo.Normal)
            {
                ret = this.model.comm.RecvData(out this.recvData);
                if (ret == ErrInfo.Normal)
                {
                    if (this.recvData == null)
                    {
                        return ErrInfo.ErrCommonBadArgument;
                    }

                    // A reply under 4 bytes is rejected.
                    if (this.recvData.Length < 4)
                    {
                        return ErrInfo.ErrAppFileReadBadParam;
                    }

                    char[] delim = new char[] { ' ' };
                    string[] recvArray = System.Text.Encoding.ASCII.GetString(this.recvData).Split(delim);

                    // Two fields give the running state and the stored count; three fields put the
                    // second into labelCount and the third into count; any other field count is an
                    // error. The state is the first reply byte read as an ASCII digit, so '1'
                    // gives 1.
                    if (recvArray.Length == 2)
                    {
                        // y
                        status = this.recvData[0] - 0x30;

                        // z0
                        string strCount = recvArray[1].TrimEnd(new char[] { '\0', '\r', '\n' });
                        // A field that is not a decimal number makes Convert.ToInt32 throw
                        // FormatException instead of returning an error code.
                        count = Convert.ToInt32(strCount, 10);
                    }
                    else if (recvArray.Length == 3)
                    {
                        // y
                        status = this.recvData[0] - 0x30;
                        // z0
                        string strCount = recvArray[1].TrimEnd(new char[] { '\0', '\r', '\n' });
                        labelCount = Convert.ToInt32(strCount, 10);

                        // z1
                        strCount = recvArray[2].TrimEnd(new char[] { '\0', '\r', '\n' });
                        count = Convert.ToInt32(strCount, 10);
                    }
                    else
                    {
                        return ErrInfo.ErrAppFileReadBadParam;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// ロギング計算
        /// </summary>
        /// <param name="logSize"></param>
        /// <param name="waitTime"></param>
        /// <returns></returns>
        private int CalcLogDataSizeAndWaitTime(out int logSize, out int waitTime)
        {
            logSize = 0;
            waitTime = 0;
            // Reads four sensor values in turn and stops at the first failure, leaving both
            // outputs 0.
            if (this.model == null || this.model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            byte[] logSettingData = new byte[4];
            int status = this.model.comm.dsComm.GetSensorParameter(0xA062, out logSettingData);
            if (status != ErrInfo.Normal)
            {
                return status;
            }

            // The four bytes of parameter 0xA062 are added together before the size calculation.
            int loggingNoSum = logSettingData[0] + logSettingData[1] +
                logSettingData[2] + logSettingData[3];

            ushort hiMainCounter = 0;
            status = this.model.comm.dsComm.GetSensorParameter(0xA061, out hiMainCounter);
            if (status != ErrInfo.Normal)
            {
                return status;
            }

            // For example, bytes 1, 1, 0, 0 and hiMainCounter 100 give 2 * 100 * 8 = 1600 bytes.
            logSize = loggingNoSum * hiMainCounter * 8;

            int measBaseCycle = 0;
            status = this.model.comm.dsComm.GetMeasureBaseCycle(out measBaseCycle);
            if (status != ErrInfo.Normal)
            {
                return status;
            }

            // Base cycle 500, prescale 3 and hiMainCounter 100 give 500 * 4 * 100 / 1000 = 200,
            // plus the 500 margin, 700; the product is taken in long so it cannot overflow before
            // the division.
            ushort prescale = 0;
            status = this.model.comm.dsComm.GetSensorParameter(0xA060, out prescale);
            if (status != ErrInfo.Normal)
            {
                return status;
            }

            //計測周期[μsec] * (プリスケール値[1～] + lowメインカウンタ値[0]) * hiメインカウンタ値[1～]/1000
            waitTime = ((int)((long)measBaseCycle * (prescale + 1) * hiMainCounter / 1000) + 500/* マージン */);

            return ErrInfo.Normal;
        }

        #endregion "設定系"
    }
}
