/*
 * Talks to a sensor node over TCP in three styles: framed request/response commands, XMODEM block
 * transfers with a CRC-16, and plain text lines ended by a delimiter read from the sensor. Senders
 * put bytes on the wire through SendData, which sets checkRecvState to WAIT. A background receive
 * thread assembles incoming bytes, checks them and, when a reply is complete, copies it to recvBuf
 * and sets the state to OK or an error. RecvData blocks on that shared state, and a one-shot timer
 * turns a long wait into TIMEOUT. ConnectSensor must succeed first, because it starts the receive
 * thread and creates the timer.
 */
using System;
using System.Text;
using System.Threading;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper;
using Omron.Evtarel.Modules.DisplacementSensorSDK.Properties;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw
{
    /// <summary>
    /// 通信クラス
    /// </summary>
    internal class Communication : IDisposable
    {
        #region private Constant

        // １バイト制御コードの定義
        private const byte SOH = 0x01;   //[SOH：ヘッダ開始]
        /// <summary>
        /// STX and ETX bracket each framed command and response; SOH, EOT, ACK, NAK and CAN are the
        /// control bytes used by SendDataXmodem and RecvDataXmodem.
        /// </summary>
        private const byte STX = 0x02;   //[STX：テキスト開始]
        private const byte ETX = 0x03;   //[ETX：テキスト終了]
        private const byte EOT = 0x04;   //[EOT：テキスト終話]
        private const byte ACK = 0x06;   //[ACK：肯定応答]
        private const byte NAK = 0x15;   //[NAK：否定応答]
        private const byte CAN = 0x18;   //[CAN：キャンセル]
        private const byte SID = 0x30;   //システムID
        /// <summary>
        /// CR and LF are appended by SendDataNoProtocol according to the delimiter code the sensor
        /// reports.
        /// </summary>
        private const byte CR = 0x0D;    //CR（ｷｬﾘｯｼﾞﾘﾀｰﾝ）
        private const byte LF = 0x0A;    //LF（ﾗｲﾝﾌｨｰﾄﾞ）

        #endregion

        #region private Variable

        /// <summary>CheckRecvData()の受信チェック状態</summary>
        private enum CHECK_RECV_STATE
        {
            /// <summary>
            /// The receive thread, the timer and RecvData coordinate through this state: SendData
            /// sets WAIT, the receive thread sets OK, ERR or CMDERR, TickTimer sets TIMEOUT or ERR,
            /// and RecvData keeps waiting only while it is WAIT.
            /// </summary>
            IDLE = 0,
            WAIT,
            OK,
            ERR,
            CMDERR,
            TIMEOUT
        }

        /// <summary>コマンドデータ位置</summary>
        private enum COMMAND_POS
        {
            /// <summary>
            /// Byte offsets in an outgoing frame: the node number is two ASCII decimal digits, the
            /// command id is four ASCII hex digits split over MRC and SRC, and data starts at 10,
            /// followed by ETX and one check byte.
            /// </summary>
            STX = 0,
            NODE_NO = 1,
            SUB_ADDR = 3,
            SID = 5,
            MRC = 6,
            SRC = 8,
            DATA = 10
        }

        /// <summary>レスポンスデータ位置</summary>
        private enum RESPONSE_POS
        {
            /// <summary>
            /// Byte offsets in a reply: the end code is two hex digits, the echoed command id spans
            /// MRC and SRC, MRES and SRES together hold a four-digit response code, and the payload
            /// starts at 15, followed by ETX and the check byte.
            /// </summary>
            STX = 0,
            NODE_NO = 1,
            SUB_ADDR = 3,
            END_CODE = 5,
            MRC = 7,
            SRC = 9,
            MRES = 11,
            SRES = 13,
            DATA = 15
        }

        /// <summary>通信IDクラス</summary>
        private CommId commId;

        /// <summary>接続状態</summary>
        private bool connectFlag;

        /// <summary>TCP通信クラス</summary>
        private TcpComm tcpComm;

        /// <summary>再接続用ポート番号</summary>
        private int savePortNo;

        /// <summary>再接続用受信サイズ</summary>
        private int saveReceiveBuffSize;

        /// <summary>再接続用切断時メソッド</summary>
        private DisConnectDelegate saveDisConnectMethod;

        /// <summary>受信スレッド</summary>
        private Thread recvThread;

        /// <summary>受信スレッド終了要求</summary>
        private volatile bool endRecvThread;

        /// <summary>
        /// Command id of the framed request still waiting for its reply, or -1 when none is
        /// pending; the receive thread matches a reply's MRC and SRC against it and discards
        /// non-STX data while it is not -1.
        /// </summary>
        private volatile int commandId = -1;

        /// <summary>受信用バッファ</summary>
        private volatile byte[] recvBuf = new byte[512000];

        /// <summary> ＩＰアドレス保持</summary>
        private byte[] saveIpAddress = new byte[4];

        /// <summary>
        /// Written by SendData, the receive thread, TickTimer and RecvData on different threads,
        /// which is why it is volatile.
        /// </summary>
        private volatile CHECK_RECV_STATE checkRecvState;                       // RecvData()の受信チェック状態
        /// <summary>
        /// Length of the last complete reply copied into recvBuf; RecvData uses it to size the
        /// array it returns.
        /// </summary>
        private volatile int recvDataSize;                                      // 受信データサイズ
        /// <summary>
        /// Created for each connection by ConnectSensor without a due time, armed by RecvData and
        /// disposed by DisConnect; RecvData returns SENSOR_NG_BUSY while it is null.
        /// </summary>
        private volatile System.Threading.Timer tmr;                            // タイマー
        /// <summary>
        /// Zero means a reply is complete as soon as its frame checks pass; a positive value makes
        /// the receive thread keep accumulating until that many bytes have arrived. Only the
        /// overloads that take a size set it, and they clear it again after their single call.
        /// </summary>
        private volatile int expectedRecvSize;                                  // 受信データ確定サイズ

        /// <summary>
        /// Guards Dispose so the thread shutdown and DisConnect run once.
        /// </summary>
        private bool disposed;

        #endregion

        #region internal Property

        /// <summary>親クラスの構造体</summary>
        internal DSComm dsComm { get; set; }

        /// <summary>ログクラス</summary>
        internal Log commLog { get; set; }

        /// <summary>通信タイムアウト時間</summary>
        internal int commTimeOut { get; set; }

        /// <summary>遅延時間</summary>
        internal int noRecvDeleyTime { get; set; }

        /// <summary>ログデータサイズ</summary>
        internal int logDataSize { get; set; }

        /// <summary>Read Variable受信時に参照するメソッド。</summary>
        internal LoggingDataInnerDelegate loggingDataMethod { get; set; }

        /// <summary>異常検出時に参照するメソッド。</summary>
        internal DisConnectDelegate disConnectMethod { get; set; }

        /// <summary>センサノード番号</summary>
        internal int nodeNo { get; set; }

        #endregion

        #region private ReadOnly

        /// <summary>
        /// Serializes socket writes, so XMODEM, plain-text and framed sends never interleave their
        /// bytes.
        /// </summary>
        private readonly object lockSend = new object();                        // 送信排他用

        /// <summary>
        /// Held across a whole framed request and its reply, so only one command is in flight and
        /// commandId refers to that command.
        /// </summary>
        private readonly object lockSendRecv = new object();                    // 送受信排他用

        /// <summary>
        /// Held while the logging callback runs on the receive thread.
        /// </summary>
        private readonly object lockLogData = new object();                     // ログデータ排他用

        #endregion

        #region internal variable

        /// <summary>
        /// Sent as the second four-digit hex field of the parameter read in GetCommDelimtCode.
        /// </summary>
        internal int GokiNo;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal Communication(CommId commId)
        {
            // A CommId is required because the receive thread and GetCommDelimtCode read command
            // codes from it.
            if (commId == null)
                throw new ArgumentNullException("commId");

            this.commId = commId;

            // Timeout and idle delay come from application settings; commLog and logDataSize are
            // left for the owner to set, and SendData, SendRecvProc and the XMODEM methods return
            // SENSOR_NG_BUSY until commLog is set.
            this.commTimeOut = Settings.Default.CommRecvTimeout;
            this.noRecvDeleyTime = Settings.Default.NoRecvDelayTime;
            this.disConnectMethod = null;
            this.nodeNo = 0;
            // The TcpComm instance is never replaced in this class, so every ConnectSensor call
            // reuses it.
            this.tcpComm = new TcpComm();
            if (tcpComm == null)
                throw new NullReferenceException("An instance of TcpComm is NULL.");
        }

        /// <summary>
        /// dispose methods.
        /// </summary>        
        protected virtual void Dispose(bool disposing)
        {
            // The receive thread is stopped even on the finalizer path; setting endRecvThread and
            // joining waits until the thread next checks the flag, which it does before each
            // tcpComm.RecvData call.
            if (!this.disposed)
            {
                // unmanaged resource release
                if (this.recvThread != null)
                {
                    this.endRecvThread = true;
                    this.recvThread.Join();
                    this.recvThread = null;
                }

                // DisConnect works on the timer and TcpComm, which are managed objects, so it runs
                // only on an explicit Dispose.
                if (disposing)
                {
                    // managed resource release
                    this.DisConnect();
                }

                this.disposed = true;
            }
        }

        public void Dispose()
        {
            // Finalization is skipped after a full dispose because Dispose(false) would have
            // nothing left to do.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Communication()
        {
            // Only the thread shutdown runs here; the socket is not closed from the finalizer.
            Dispose(false);
        }

        /// <summary>
        /// センサノードとの接続(TCP)
        /// </summary>
        /// <param name="ipAddress">ＩＰアドレス</param>
        /// <param name="portNo">ポート番号</param>
        /// <param name="receiveBuffSize">受信サイズ</param>
        /// <param name="method">切断時に参照するメソッド</param>
        /// <returns>エラー番号</returns>
        internal int ConnectSensor(byte[] ipAddress, int portNo, int receiveBuffSize, DisConnectDelegate method)
        {
            if (this.tcpComm == null)
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG_BUSY;

            // 既にセンサノードに接続中であれば切断
            if (IsConnect())
                DisConnect();

            // 切断時に参照するメソッド
            disConnectMethod = method;

            // 指定のポートで接続
            string ip = string.Format("{0}.{1}.{2}.{3}", ipAddress[0], ipAddress[1],
                                                               ipAddress[2], ipAddress[3]);
            if (this.recvThread != null)
            {
                // A receive thread left from an earlier connection is stopped and joined
                // before the socket is connected again, so it never reads the new connection.
                this.endRecvThread = true;
                this.recvThread.Join();
                this.recvThread = null;
            }
            // ipAddress must hold at least four bytes, which were formatted above as dotted
            // decimal; a negative result from Connect counts as failure and is reported as
            // SENSOR_CANNOT_CONNECT.
            int ret = this.tcpComm.Connect(ip, portNo, receiveBuffSize);
            if (ret >= 0)
            {//接続成功
                // 受信スレッド作成
                this.recvThread = new Thread(new ThreadStart(RecvThread));
                // As a background thread it does not keep the process alive; its loop ends only
                // when endRecvThread is set.
                this.recvThread.IsBackground = true;
                this.recvThread.Name = "Recv Thread";
                // The stop flag is cleared before Start, otherwise the new thread would see the
                // request left by DisConnect and return at once.
                endRecvThread = false;
                this.recvThread.Start();

                // タイマー
                TimerCallback cb = new TimerCallback(this.TickTimer);
                // Created with no due time, the timer fires only after RecvData arms it with
                // Change.
                tmr = new System.Threading.Timer(cb);

                // 再接続用保持
                Array.Copy(ipAddress, saveIpAddress, this.saveIpAddress.Length);
                // These saved values let ReConnect repeat the same connection after DisConnect.
                savePortNo = portNo;
                saveReceiveBuffSize = receiveBuffSize;
                saveDisConnectMethod = method;

                // 成功
                connectFlag = true;
                // Any non-negative result from TcpComm.Connect is reported to the caller as 0.
                ret = 0;
            }
            else
            {//接続失敗
                connectFlag = false;
                ret = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_CONNECT;
            }
            return ret;
        }

        /// <summary>
        /// 接続状態取得
        /// </summary>        
        internal bool IsConnect()
        {
            // Reflects only the last ConnectSensor or DisConnect call; a connection dropped by the
            // peer is reported through disConnectMethod, not here.
            return connectFlag;
        }

        /// <summary>
        /// 切断
        /// </summary>        
        internal void DisConnect()
        {
            // TCP:サーバーとの接続を切断
            if (this.connectFlag)
            {
                // Only an established connection is torn down: the timer is disposed, the receive
                // thread is asked to stop without being joined, and TcpComm is disposed. The
                // thread is joined later, by ConnectSensor or Dispose.
                if (this.tmr != null)
                    this.tmr.Dispose();

                this.endRecvThread = true;
                if (this.tcpComm != null)
                    this.tcpComm.Dispose();
            }
            // The flag is cleared even when not connected, so a second DisConnect call has no
            // further effect.
            this.connectFlag = false;
        }

        /// <summary>
        /// クラスポートと再接続する
        /// </summary>        
        /// <param name="waitTime">切断してから接続するまでの待ち時間(ミリ秒)</param>
        internal int ReConnect(int waitTime)
        {
            // 未接続の場合はエラー
            if (!IsConnect())
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG;

            // 切断
            DisConnect();
            // 切断時点のポートで接続
            Thread.Sleep(waitTime);
            // ReConnect fails with SENSOR_NG unless connected; it reconnects with the address,
            // port, buffer size and disconnect handler saved by the last successful ConnectSensor
            // after sleeping waitTime milliseconds, and returns ConnectSensor's result.
            return ConnectSensor(saveIpAddress, savePortNo, saveReceiveBuffSize, saveDisConnectMethod);
        }

        /// <summary>
        /// 送受信(コマンド、ＩＮ)
        /// </summary>
        internal int SendRecv(int commandId, byte[] sendData, out byte[] recvData)
        {
            // Overloads without noSync always wait for the reply.
            return SendRecv(commandId, sendData, out recvData, false);
        }

        /// <summary>
        /// 送受信(コマンド、ＩＮ)
        /// </summary>
        internal int SendRecv(int commandId, byte[] sendData, out byte[] recvData, bool noSync)
        {
            // Every SendRecv overload ends here; when noSync is true the frame is only sent and
            // recvData stays empty.
            return SendRecvProc(commandId, sendData, out recvData, noSync);
        }

        /// <summary>
        /// 送受信(コマンド、ＯＵＴ)
        /// </summary>
        internal int SendRecv(int commandId, out byte[] recvData)
        {
            return SendRecv(commandId, out recvData, false);
        }

        /// <summary>
        /// 送受信(コマンド、ＯＵＴ)
        /// </summary>
        internal int SendRecv(int commandId, out byte[] recvData, bool noSync)
        {
            // An empty data array yields a frame that carries only the command id.
            byte[] dmy = new byte[0];
            return SendRecv(commandId, dmy, out recvData, noSync);
        }

        /// <summary>
        /// 送受信(コマンドのみ)
        /// </summary>
        internal int SendRecv(int commandId, int data, int data2, int data3, out byte[] recvData)
        {
            return SendRecv(commandId, data, data2, data3, out recvData, false);
        }

        /// <summary>
        /// 送受信(コマンドのみ)
        /// </summary>
        internal int SendRecv(int commandId, int data, int data2, int data3, out byte[] recvData, bool noSync)
        {
            // The three ints become the whole data field of the frame.
            byte[] dmy = new byte[0];
            return SendRecv(commandId, data, data2, data3, dmy, out recvData, noSync);
        }

        /// <summary>
        /// 送受信(ＩＮ)
        /// int型を指定してください
        /// </summary>
        internal int SendRecv(int commandId, int data, int data2, int data3, byte[] sendData, out byte[] recvData)
        {
            return SendRecv(commandId, data, data2, data3, sendData, out recvData, false);
        }

        /// <summary>
        /// 送受信(ＩＮ)
        /// int型を指定してください
        /// </summary>
        internal int SendRecv(int commandId, int data, int data2, int data3, byte[] sendData, out byte[] recvData, bool noSync)
        {
            // Each int is written as uppercase hex with at least four digits, e.g. data 0x12,
            // data2 1 and data3 0x100 give "001200010100" before sendData; a value above 0xFFFF or
            // a negative one formats with more digits and shifts the fields after it.
            byte[] dmyData1 = Encoding.ASCII.GetBytes(string.Format("{0:X4}", data));
            byte[] dmyData2 = Encoding.ASCII.GetBytes(string.Format("{0:X4}", data2));
            byte[] dmyData3 = Encoding.ASCII.GetBytes(string.Format("{0:X4}", data3));
            byte[] dmyAllData = new byte[dmyData1.Length + dmyData2.Length
                                            + dmyData3.Length + sendData.Length];
            Array.Copy(dmyData1, dmyAllData, dmyData1.Length);
            Array.Copy(dmyData2, 0, dmyAllData, dmyData1.Length, dmyData2.Length);
            Array.Copy(dmyData3, 0, dmyAllData, dmyData1.Length + dmyData2.Length, dmyData3.Length);
            Array.Copy(sendData, 0, dmyAllData, dmyData1.Length + dmyData2.Length
                                                + dmyData3.Length, sendData.Length);
            return SendRecv(commandId, dmyAllData, out recvData, noSync);
        }

        /// <summary>
        /// 送受信(ＩＮ)
        /// コマンドを指定した場合はbyte型を指定してください
        /// </summary>
        internal int SendRecv(int commandId, byte data, int data2, byte data3, int data4, byte[] sendData, out byte[] recvData)
        {
            return SendRecv(commandId, data, data2, data3, data4, sendData, out recvData, false);
        }

        /// <summary>
        /// 送受信(受信サイズ指定)
        /// </summary>
        internal int SendRecv(int commandId, byte data, int data2, byte data3, int data4, byte[] sendData, out byte[] recvData, int expectedRecvSize)
        {
            // The field is set before and cleared after the exchange, so the size applies only to
            // this reply while the receive thread reads it concurrently.
            this.expectedRecvSize = expectedRecvSize;
            int ret = SendRecv(commandId, data, data2, data3, data4, sendData, out recvData, false);
            this.expectedRecvSize = 0;

            return ret;
        }

        /// <summary>
        /// 送受信(ＩＮ)
        /// </summary>
        internal int SendRecv(int commandId, byte data, int data2, byte data3, int data4, byte[] sendData, out byte[] recvData, bool noSync)
        {
            // byte fields take two hex digits and int fields four, so data 0x05, data2 0x10, data3
            // 0xFF and data4 3 give "05", "0010", "FF" and "0003" ahead of sendData.
            byte[] dmyData = Encoding.ASCII.GetBytes(string.Format("{0:X2}", data));
            byte[] dmyData2 = Encoding.ASCII.GetBytes(string.Format("{0:X4}", data2));
            byte[] dmyData3 = Encoding.ASCII.GetBytes(string.Format("{0:X2}", data3));
            byte[] dmyData4 = Encoding.ASCII.GetBytes(string.Format("{0:X4}", data4));
            byte[] dmyAllData = new byte[dmyData.Length + dmyData2.Length + dmyData3.Length + dmyData4.Length + sendData.Length];
            Array.Copy(dmyData, dmyAllData, dmyData.Length);
            Array.Copy(dmyData2, 0, dmyAllData, dmyData.Length, dmyData2.Length);
            Array.Copy(dmyData3, 0, dmyAllData, dmyData.Length + dmyData2.Length, dmyData3.Length);
            Array.Copy(dmyData4, 0, dmyAllData, dmyData.Length + dmyData2.Length + dmyData3.Length, dmyData4.Length);
            Array.Copy(sendData, 0, dmyAllData, dmyData.Length + dmyData2.Length + dmyData3.Length + dmyData4.Length, sendData.Length);
            return SendRecv(commandId, dmyAllData, out recvData, noSync);
        }

        /// <summary>
        /// 送受信(ＩＮ)
        /// </summary>
        internal int SendRecv(int commandId, byte data, byte data2, int data3, byte[] sendData, out byte[] recvData)
        {
            return SendRecv(commandId, data, data2, data3, sendData, out recvData, false);
        }

        /// <summary>
        /// 送受信(ＩＮ)
        /// </summary>
        internal int SendRecv(int commandId, byte data, byte data2, int data3, byte[] sendData, out byte[] recvData, bool noSync)
        {
            // Layout is two, two and four hex digits, e.g. 1, 2 and 0x1234 give "01", "02" and
            // "1234" ahead of sendData.
            byte[] dmyData = Encoding.ASCII.GetBytes(string.Format("{0:X2}", data));
            byte[] dmyData2 = Encoding.ASCII.GetBytes(string.Format("{0:X2}", data2));
            byte[] dmyData3 = Encoding.ASCII.GetBytes(string.Format("{0:X4}", data3));
            byte[] dmyAllData = new byte[dmyData.Length + dmyData2.Length + dmyData3.Length + sendData.Length];
            Array.Copy(dmyData, dmyAllData, dmyData.Length);
            Array.Copy(dmyData2, 0, dmyAllData, dmyData.Length, dmyData2.Length);
            Array.Copy(dmyData3, 0, dmyAllData, dmyData.Length + dmyData2.Length, dmyData3.Length);
            Array.Copy(sendData, 0, dmyAllData, dmyData.Length + dmyData2.Length + dmyData3.Length, sendData.Length);
            return SendRecv(commandId, dmyAllData, out recvData, noSync);
        }

        /// <summary>
        /// 送受信
        /// </summary>
        /// <param name="commandId">コマンドID</param>
        /// <param name="sendData">データ</param>
        /// <param name="recvData">受信データ</param>
        /// <param name="noSync">対向機との通信手順にしたがって同期をとるかどうか true(同期をとらない) false(同期をとる)</param>
        /// <returns>エラー番号</returns>
        private int SendRecvProc(int commandId, byte[] sendData, out byte[] recvData, bool noSync)
        {
            // recvData starts empty, so every early return and a reply with no payload hand back a
            // zero-length array.
            recvData = new byte[0];
            if (commLog == null)
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG_BUSY;

            commLog.OutputStringLog(
                    string.Format("lockSendRecv start commandId=0x{0:x}", commandId));
            lock (lockSendRecv)
            {
                // 送信データ作成
                byte[] sendByteData = new byte[(int)COMMAND_POS.DATA + sendData.Length + 2];
                // Frame layout: STX, the node number as two decimal digits (nodeNo 7 gives "07"),
                // sub-address "00", '0' at the SID position, the command id as four hex digits,
                // the data, ETX and the check byte. With commandId 0x0101, nodeNo 0 and no data
                // the frame is 12 bytes long.
                sendByteData[(int)COMMAND_POS.STX] = STX;
                sendByteData[(int)COMMAND_POS.NODE_NO] = (byte)((this.nodeNo / 10) + '0');
                sendByteData[(int)COMMAND_POS.NODE_NO + 1] = (byte)((this.nodeNo % 10) + '0');
                sendByteData[(int)COMMAND_POS.SUB_ADDR] = (byte)'0';
                sendByteData[(int)COMMAND_POS.SUB_ADDR + 1] = (byte)'0';
                sendByteData[(int)COMMAND_POS.SID] = (byte)'0';
                // Of the four hex characters, the first two go to MRC and the last two to SRC.
                byte[] dmyData = Encoding.ASCII.GetBytes(string.Format("{0:X4}", commandId));
                sendByteData[(int)COMMAND_POS.MRC] = dmyData[0];
                sendByteData[(int)COMMAND_POS.MRC + 1] = dmyData[1];
                sendByteData[(int)COMMAND_POS.SRC] = dmyData[2];
                sendByteData[(int)COMMAND_POS.SRC + 1] = dmyData[3];
                Array.Copy(sendData, 0, sendByteData, (int)COMMAND_POS.DATA, sendData.Length);
                sendByteData[(int)COMMAND_POS.DATA + sendData.Length] = ETX;
                // BCCはSTXの次からETXまでで計算する
                byte sum = 0x00;
                // The XOR covers every byte from index 1 through ETX, leaving out STX and the
                // check byte itself; the receive thread checks replies the same way.
                for (int i = 1; i < sendByteData.Length - 1; i++)
                    sum ^= sendByteData[i];
                sendByteData[sendByteData.Length - 1] = sum;

                // commandId is published before sending, so the receive thread, which may see the
                // reply at any moment, can match it.
                this.commandId = commandId;

                // データ送信
                int v = SendData(sendByteData);
                // A failed send skips the receive. With noSync a reply that arrives after
                // commandId returns to -1 falls into the receive thread's command id mismatch
                // branch.
                if (v == (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK && noSync == false)
                {
                    // データ受信
                    byte[] recvdata;
                    v = RecvData(out recvdata);
                    commLog.OutputCommandLog(v, commandId, recvdata);
                    if (v != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                    {
                        commLog.OutputStringLog(
                            string.Format("ret Error !! ret={0}", v));
                        // commandId is reset so that later unframed data is not discarded by the
                        // receive thread.
                        this.commandId = -1;
                        return v;
                    }

                    // レスポンスコード判定
                    if (recvdata[0] != STX)
                    {
                        commLog.OutputStringLog(
                            "STX Error !!");
                        return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                    }
                    //ｴﾗｰｺｰﾄﾞを判定する
                    uint errcode = Convert.ToUInt32(Encoding.ASCII.GetString(recvdata, (int)RESPONSE_POS.MRES, 4), 16);
                    if (errcode != 0)
                    {
                        commLog.OutputStringLog(
                            string.Format("RES Error !! res=0x{0:x}", errcode));
                        if (errcode == 0x2204)
                            return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_SAMPLING_MODE;
                        else
                            return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG;
                    }

                    // レスポンスデータコピー
                    if (recvdata.Length - (int)RESPONSE_POS.DATA - 2 > 0)
                    {
                        // The payload is the reply minus the 15-byte header and the trailing ETX
                        // and check byte, e.g. a 23-byte reply gives 6 bytes, while a 17-byte
                        // reply leaves recvData empty.
                        recvData = new byte[recvdata.Length - (int)RESPONSE_POS.DATA - 2];
                        Array.Copy(recvdata, (int)RESPONSE_POS.DATA, recvData, 0, recvData.Length);
                    }
                }
                this.commandId = -1;
                commLog.OutputStringLog("lockSendRecv end");
                commLog.OutputNewLine();

                // v is SENSOR_OK here after a completed exchange, or the SendData error when
                // sending failed.
                return v;
            }
        }
        /// <summary>
        /// Sends raw bytes under lockSend; returns SENSOR_NG_BUSY without commLog, SENSOR_NG for
        /// null and SENSOR_CANNOT_RECEIVE if TcpComm reports a negative result.
        /// </summary>
        internal int SendData(byte[] sendData)
        {
            if (commLog == null)
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG_BUSY;
            if (sendData == null)
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG;

            commLog.OutputStringLog(
                    "lockSend start");
            lock (lockSend)
            {
                // 送信処理
                int ret = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK;
                // An empty array sends nothing, leaves checkRecvState untouched and returns
                // SENSOR_OK.
                if (sendData.Length != 0)
                {
                    // The state is set to WAIT before the bytes go out, so a reply handled by the
                    // receive thread right after the send cannot be overwritten back to WAIT.
                    checkRecvState = CHECK_RECV_STATE.WAIT;

                    ret = this.tcpComm.SendData(sendData);
                    commLog.OutputCommandLog(ret, -1, sendData);
                    if (ret < 0)
                    {
                        ret = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                    }
                }
                commLog.OutputStringLog("lockSend end");
                return ret;
            }
        }
        /// <summary>
        /// 受信処理
        /// </summary>
        /// <param name="recvData">受信データ</param>
        /// <param name="expectedRecvSize">受信データ確定サイズ</param>
        /// <returns>エラー番号</returns>
        internal int RecvData(out byte[] recvData, int expectedRecvSize)
        {
            // Sets the size expectation for this one receive and clears it afterwards.
            this.expectedRecvSize = expectedRecvSize;
            int ret = RecvData(out recvData);
            this.expectedRecvSize = 0;

            return ret;
        }
        /// <summary>
        /// Blocks until the receive thread reports a result or commTimeOut milliseconds pass. It
        /// keeps waiting only while checkRecvState is WAIT, so a preceding SendData or successful
        /// RecvData must have set it; otherwise it returns at once with the error for the current
        /// state.
        /// </summary>
        internal int RecvData(out byte[] recvData)
        {
            recvData = new byte[0];

            // The timer exists only after ConnectSensor has succeeded.
            if (tmr == null)
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG_BUSY;

            // 受信チェックスレッド開始
            Thread recvCheck = new Thread(new ThreadStart(CheckRecv));
            recvCheck.IsBackground = true;
            recvCheck.Name = "Recv Check";
            recvCheck.Start();

            // タイマー開始
            tmr.Change(commTimeOut, Timeout.Infinite);

            // スレッドは受信チェック終了まで待つ
            recvCheck.Join();

            // タイマー終了
            tmr.Change(Timeout.Infinite, Timeout.Infinite);

            // エラー種別をここで判定
            if (checkRecvState != CHECK_RECV_STATE.OK)
            {
                // エラー種別をここで判定
                int err = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                // ERR and the default case map to SENSOR_CANNOT_RECEIVE, CMDERR (an "ER" reply) to
                // SENSOR_NG, and TIMEOUT to SENSOR_TIMEOUT.
                switch (checkRecvState)
                {
                    case CHECK_RECV_STATE.ERR:
                        err = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                        break;
                    case CHECK_RECV_STATE.CMDERR:
                        err = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG;
                        break;
                    case CHECK_RECV_STATE.TIMEOUT:
                        err = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_TIMEOUT;
                        break;
                    default:
                        err = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                        break;
                }
                return err;
            }

            // 受信データを呼び出し元へ渡す
            recvData = new byte[recvDataSize];
            // The reply is copied out of recvBuf before the state is reset to WAIT, so the next
            // RecvData call waits for another reply.
            Array.Copy(recvBuf, 0, recvData, 0, recvData.Length);
            checkRecvState = CHECK_RECV_STATE.WAIT;

            return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK;
        }

        /// <summary>
        /// 受信チェック
        /// </summary>
        private void CheckRecv()
        {
            // 受信完了待ち
            while (checkRecvState == CHECK_RECV_STATE.WAIT)
            {
                // The polling interval comes from settings; this loop is the only wait, so its
                // delay bounds how quickly a result is noticed.
                Thread.Sleep(Settings.Default.RecvCheckDelayTime);
            }
        }

        /// <summary>
        /// 受信スレッド
        /// </summary>
        private void RecvThread()
        {
            // This check runs before the loop and outside its try, so a missing log or TcpComm
            // ends the thread with an exception.
            if (this.commLog == null || this.tcpComm == null)
            {
                throw new NullReferenceException("The member variable used by the RecvThread method is null.");
            }

            // 受信バッファ
            byte[] tempRecvBuf = new byte[512000];

            // 受信データポインタ
            int DataPos = 0;
            // Set after the disconnect handler fires, so repeated receive errors report only one
            // disconnect; cleared again once data arrives.
            bool isExceptRecvLoop = false;

            // 常に受信データを待つ
            while (true)
            {
                // Exceptions are logged, the buffered data is dropped and the loop continues.
                try
                {
                    int ret;
                    byte[] tempData;

                    // Polls TcpComm: errors are logged and may notify, empty reads sleep
                    // noRecvDeleyTime milliseconds, and the first non-empty chunk leaves the loop.
                    // endRecvThread is checked on every pass, which is how DisConnect and Dispose
                    // stop the thread.
                    while (true)
                    {
                        if (endRecvThread == true)
                        {
                            return;
                        }

                        ret = this.tcpComm.RecvData(out tempData);
                        if (ret < 0)
                        {
                            // エラー発生したら通知する。
                            this.commLog.OutputStringLog(string.Format("RecvData() Error ret={0}", ret));
                            if (disConnectMethod != null)
                            {
                                if ((isExceptRecvLoop == false) && (endRecvThread == false))
                                {
                                    // 切断したときに取得したTCP受信エラーは切断時以外に無視する。
                                    this.commLog.OutputStringLog("DisConnect !!");
                                    isExceptRecvLoop = true;
                                    // The disconnect handler runs on the receive thread.
                                    disConnectMethod();
                                }
                            }
                        }
                        else if (tempData.Length == 0)
                        {
                            // 受信できない場合は、スレッドを休める
                            Thread.Sleep(noRecvDeleyTime);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // 受信したデータを追加
                    Array.Copy(tempData, 0, tempRecvBuf, DataPos, tempData.Length);
                    // Chunks accumulate in tempRecvBuf at DataPos; a chunk that would overrun its
                    // 512000 bytes makes Array.Copy throw, and the catch below drops everything
                    // buffered.
                    DataPos += tempData.Length;
                    isExceptRecvLoop = false;

                    // Only the first buffered byte decides the path: STX means a framed reply, and
                    // anything else is handled as raw XMODEM or text data.
                    if (tempRecvBuf[0] == STX)
                    {
                        // ログデータのサイズ
                        int dataTopOffset = logDataSize;
                        // Fewer than 9 bytes is too short to check, so the thread waits for more.
                        if (DataPos < 9)
                        {
                            this.commLog.OutputStringLog(
                                "Add Recv(Defect Length) !!");
                            continue;
                        }

                        // BCCの位置
                        int bccPos = DataPos - 1;
                        // With logDataSize above 0 a measurement frame may be followed by more
                        // data in the same buffer. With logDataSize 8 the frame is 15 + 8 + 2 = 25
                        // bytes, so if more than 25 bytes are buffered ETX must be at index 23 and
                        // the check byte at 24; otherwise ETX must be the second-to-last byte.
                        if (dataTopOffset > 0)
                        {
                            if (DataPos > (int)RESPONSE_POS.DATA + dataTopOffset + 2)
                            {
                                // 計測値の後ろに続くデータがある場合は計測値の後ろでETXを判定する
                                if (tempRecvBuf[(int)RESPONSE_POS.DATA + dataTopOffset] != ETX)
                                {
                                    this.commLog.OutputStringLog(
                                        "ETX Error !!");
                                    // A misplaced ETX means the buffer does not start on a frame
                                    // boundary, so all of it is discarded.
                                    DataPos = 0;
                                    continue;
                                }
                                bccPos = (int)RESPONSE_POS.DATA + dataTopOffset + 1;
                            }
                            else if (tempRecvBuf[DataPos - 2] != ETX)
                            {
                                this.commLog.OutputStringLog(
                                    "Add Logging Recv(No ETX) !!");
                                continue;
                            }
                        }
                        else if (tempRecvBuf[DataPos - 2] != ETX)
                        {
                            this.commLog.OutputStringLog(
                                "Add Recv(No ETX) !!");
                            continue;
                        }

                        // BCCの判定
                        byte sum = 0x00;
                        // Same XOR as for an outgoing frame, from index 1 through ETX.
                        for (int i = 1; i < bccPos; i++)
                            sum ^= tempRecvBuf[i];
                        if (sum != tempRecvBuf[bccPos])
                        {
                            // With a positive expectedRecvSize, a failed check before that many
                            // bytes have arrived is treated as an incomplete reply; with 0 the
                            // buffer is discarded.
                            if (DataPos < this.expectedRecvSize)
                            {
                                this.commLog.OutputStringLog(
                                    "Add Recv(No BCC) !!");
                                continue;
                            }
                            else
                            {
                                this.commLog.OutputStringLog(
                                    "BCC Error !!");
                                DataPos = 0;
                                continue;
                            }
                        }

                        // ノード番号の判定
                        if (Convert.ToUInt16(Encoding.ASCII.GetString(tempRecvBuf, (int)RESPONSE_POS.NODE_NO, 2), 10)
                            != this.nodeNo)
                        {
                            // The node number is parsed as two decimal digits and must equal
                            // nodeNo; the same keep-or-discard rule as for the check byte applies.
                            if (DataPos < this.expectedRecvSize)
                            {
                                this.commLog.OutputStringLog(
                                    "Add Recv(No Node No.) !!");
                                continue;
                            }
                            else
                            {
                                this.commLog.OutputStringLog(
                                    "Node No. Error !!");
                                DataPos = 0;
                                continue;
                            }
                        }

                        // エラーチェック
                        ushort endCode = Convert.ToUInt16(Encoding.ASCII.GetString(tempRecvBuf
                            , (int)RESPONSE_POS.END_CODE, 2), 16);
                        // ENDコードが 00 or 0f の場合 (00=正常 0F=警告)
                        switch (endCode)
                        {
                            // Any end code other than 0x00 or 0x0F ends the pending RecvData with
                            // ERR and discards the buffer.
                            case 0x00:
                            case 0x0f:
                                break;
                            default:
                                this.commLog.OutputStringLog(
                                    "End Code Error !!");
                                DataPos = 0;
                                checkRecvState = CHECK_RECV_STATE.ERR;
                                continue;
                        }

                        // ENDコードが 00 or 0f ならば、以下を実施。
                        if (DataPos < (int)RESPONSE_POS.DATA + 2)
                        {
                            // A reply shorter than 17 bytes cannot hold the header, ETX and check
                            // byte.
                            this.commLog.OutputStringLog(
                                "Recv Length Error !!");
                            DataPos = 0;
                            checkRecvState = CHECK_RECV_STATE.ERR;
                            continue;
                        }
                        else if (this.expectedRecvSize > 0)
                        {
                            // 期待のサイズになってないなら、途中データとみなして受信を続ける。
                            if (DataPos < this.expectedRecvSize)
                            {
                                this.commLog.OutputStringLog(
                                    "Add Recv(No Recv Size.) !!");
                                continue;
                            }
                        }

                        // The four characters at MRC are the echoed command id; while commandId is
                        // -1 no reply can match it.
                        uint cmdId = Convert.ToUInt32(Encoding.ASCII.GetString(tempRecvBuf, (int)RESPONSE_POS.MRC, 4), 16);
                        if (cmdId == this.commandId)
                        {
                            // コマンド一致(通信開始から終了まで完了のデータ受信)
                            this.commandId = -1;
                            // The whole frame, header included, is handed to RecvData through
                            // recvBuf and recvDataSize before the state changes to OK, so the
                            // reader never sees a half-copied reply.
                            Array.Copy(tempRecvBuf, recvBuf, DataPos);
                            this.recvDataSize = DataPos;
                            DataPos = 0;
                            checkRecvState = CHECK_RECV_STATE.OK;
                        }
                        else if (dataTopOffset != 0 && cmdId == this.commId.CmdReadVariable)
                        {
                            // 受信したのは計測値
                            this.commLog.OutputStringLog("recv CmdReadVariable(0x0101)");
                            // A measurement frame that is not complete yet stays buffered.
                            if (DataPos < (int)RESPONSE_POS.DATA + dataTopOffset + 2)
                            {
                                this.commLog.OutputStringLog(
                                    "Add Logging Recv(Defect Length) !!");
                                continue;
                            }

                            this.commLog.OutputMemoryLog("Start this.lockLogData");

                            lock (this.lockLogData)
                            {
                                // データを宛先先に自動通知
                                byte[] loggingData = new byte[dataTopOffset];
                                // Only the logDataSize payload bytes after the header go to
                                // loggingDataMethod, which runs on this thread under lockLogData.
                                Array.Copy(tempRecvBuf, (int)RESPONSE_POS.DATA, loggingData, 0, loggingData.Length);
                                if (this.loggingDataMethod != null)
                                {
                                    commLog.OutputStringLog(string.Format("loggingData.Length={0}", loggingData.Length));
                                    loggingDataMethod(loggingData);
                                }
                            }
                            this.commLog.OutputMemoryLog("End this.lockLogData");

                            // 処理した計測値を取り除き、残りのデータを先頭に詰める
                            DataPos -= (int)RESPONSE_POS.DATA + dataTopOffset + 2;
                            // The consumed frame is removed and any following bytes are moved to
                            // the front; 40 buffered bytes with logDataSize 8 leave 15 bytes at
                            // index 0, which are examined again only after the next chunk arrives.
                            Array.Copy(tempRecvBuf, (int)RESPONSE_POS.DATA + dataTopOffset + 2, tempRecvBuf, 0, DataPos);
                        }
                        else
                        {
                            // Any other command id is logged with a dump of the buffer and
                            // discarded, without changing checkRecvState.
                            this.commLog.OutputStringLog(
                                string.Format("CommandID Error cmdId=0x{0,4:x} this.commandId=0x{1,4:x}",
                                    cmdId, this.commandId));
                            byte[] dumpBuf = new byte[DataPos];
                            Array.Copy(tempRecvBuf, dumpBuf, DataPos);
                            DataPos = 0;
                            this.commLog.OutputCommandLog(ret, (int)cmdId, dumpBuf);
                        }
                    }
                    else
                    {
                        // Raw data that arrives while a framed command is pending is discarded.
                        if (this.commandId != -1)
                        {
                            DataPos = 0;
                            continue;
                        }
                        else if (DataPos < this.expectedRecvSize)
                        {
                            // With a positive expectedRecvSize, an early "ER" prefix ends the wait
                            // with CMDERR; otherwise the partial data keeps accumulating.
                            if (DataPos >= 2)
                            {
                                // エラー応答(ER)の判定
                                if (tempRecvBuf[0] == 'E'
                                    && tempRecvBuf[1] == 'R')
                                {
                                    this.commLog.OutputStringLog("xModem ER Error !!");
                                    DataPos = 0;
                                    checkRecvState = CHECK_RECV_STATE.CMDERR;
                                    continue;
                                }
                            }
                            this.commLog.OutputStringLog("xModem Add Recv(Defect Length) !!");
                            continue;
                        }
                        else
                        {
                            // Otherwise the buffered bytes are delivered as they are; with
                            // expectedRecvSize 0 each received chunk counts as a complete reply,
                            // which is the path the single-byte XMODEM responses and unframed text
                            // replies take.
                            Array.Copy(tempRecvBuf, recvBuf, DataPos);
                            this.recvDataSize = DataPos;
                            DataPos = 0;

                            // 送りっぱなしになっているアクセプトを受信したことにする
                            if (0 < this.expectedRecvSize)
                            {
                                // When a size was expected, one more chunk is read and discarded
                                // before the reply is reported.
                                this.tcpComm.RecvData(out tempData);
                            }
                            checkRecvState = CHECK_RECV_STATE.OK;
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Any exception, such as a failed hex parse of a damaged header, is logged and
                    // the buffer is dropped; the loop then continues.
                    commLog.OutputStringLog(
                        string.Format("Error RecvThread() Exception {0}", exp.Message));
                    DataPos = 0;
                }
            }
        }

        /// <summary>
        /// タイマー処理
        /// </summary>
        private void TickTimer(Object state)
        {
            // タイマー終了
            if (tmr == null)
            {
                // With no timer the wait ends with ERR instead of TIMEOUT.
                checkRecvState = CHECK_RECV_STATE.ERR;
                return;
            }
            // Fires once, commTimeOut milliseconds after RecvData arms it; stopping the timer and
            // setting TIMEOUT ends CheckRecv's loop.
            tmr.Change(Timeout.Infinite, Timeout.Infinite);

            checkRecvState = CHECK_RECV_STATE.TIMEOUT;
        }        
        /// <summary>
        /// 送信処理(ＸＭＯＤＥＭ)
        /// </summary>
        /// <param name="sendData">送信データ</param>
        /// <returns>エラー番号</returns>
        internal int SendDataXmodem(byte[] sendData)
        {
            // Waits for the receiver's start byte, sends 128-byte blocks one at a time until each
            // is acknowledged, then sends EOT until it is acknowledged. SENSOR_OK is returned only
            // after that final ACK.
            if (commLog == null)
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG_BUSY;
            if (sendData == null)
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG;

            try
            {
                // タイムアウト時間
                int orgCommTimeOut = commTimeOut;
                int ret;
                byte[] tempRecvData;
                int retryCount = 0;
                int cancelCount = 0;
                bool isSyncComplete = false;

                // 受信側の開始要求を待つ
                do
                {
                    // commTimeOut is raised to 60 seconds for each wait for the start byte and
                    // restored right after, so other callers keep the configured timeout.
                    this.commTimeOut = 60000;
                    ret = RecvData(out tempRecvData);
                    this.commTimeOut = orgCommTimeOut;
                    // A timeout while waiting to start ends the transfer at once; other receive
                    // failures or empty replies count toward the ten retries.
                    if (ret == (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_TIMEOUT)
                    {
                        return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_TIMEOUT;
                    }
                    else if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK || tempRecvData.Length < 1)
                    {
                        ++retryCount;
                        if (retryCount >= 10)
                        {
                            return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                        }
                        continue;
                    }
                    switch (tempRecvData[0])
                    {
                        // Two CAN bytes before a NAK or 'C' abort; a single CAN is tolerated.
                        case CAN:      // CAN受信
                            retryCount = 0;
                            ++cancelCount;
                            if (cancelCount >= 2)
                            {
                                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                            }
                            break;
                        // NAK and 'C' (67) both start the transfer; blocks always carry a CRC-16
                        // whichever of them arrived.
                        case NAK:      // NAKﾊﾟｹｯﾄ受け取った場合は、送信を試みる
                            retryCount = 0;
                            cancelCount = 0;
                            isSyncComplete = true;
                            break;
                        case 67:       // Cﾊﾟｹｯﾄ受け取った場合は、送信を試みる
                            retryCount = 0;
                            cancelCount = 0;
                            isSyncComplete = true;
                            break;
                        default:
                            ++retryCount;
                            if (retryCount >= 10)
                            {
                                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                            }
                            break;
                    }
                } while (isSyncComplete == false);

                // XModemの開始を可能とした状態
                retryCount = 0;
                cancelCount = 0;
                // blockNo counts from 0 and selects the data offset blockNo * 128.
                int blockNo = 0;
                while (true)
                {
                    byte[] sendPackData = new byte[3 + 128 + 2];     // XModemパケット
                    // After the last block, blockNo * 128 reaches or passes the data length and a
                    // lone EOT is sent. For 300 bytes, blocks 0 to 2 carry 128, 128 and 44 bytes,
                    // and blockNo 3 (384 >= 300) sends EOT.
                    if ((blockNo * 128) >= sendData.Length)
                    {
                        // 全データ送信後はEOT送信
                        sendPackData = new byte[] { EOT };
                    }
                    else
                    {
                        // SOH（1Byte）
                        sendPackData[0] = SOH;
                        // No.（1Byte）
                        sendPackData[1] = (byte)(((blockNo + 1) % 256));
                        // iNo.(1Byte)
                        sendPackData[2] = (byte)~(sendPackData[1]);

                        // The final short block copies only Length % 128 bytes; the rest of its
                        // 128-byte field stays zero from array creation.
                        if (sendData.Length - ((blockNo * 128)) < 128)
                        {
                            // １２８バイト未満
                            Array.Copy(sendData, (blockNo * 128), sendPackData, 3, sendData.Length % 128);
                        }
                        else
                        {
                            // 数値データ（128Byte）
                            Array.Copy(sendData, (blockNo * 128), sendPackData, 3, 128);
                        }

                        // CRC（2Byte）
                        int crc = CreateCRC(sendPackData, 3, 128);
                        // Block numbers start at 1 and wrap at 256, the third byte holds the
                        // complement of the number, and the CRC covers only the 128 data bytes and
                        // is stored high byte first.
                        sendPackData[sendPackData.Length - 2] = (byte)((crc >> 8) & 0xFF);
                        sendPackData[sendPackData.Length - 1] = (byte)((crc) & 0xFF);
                    }

                    // SendData also sets checkRecvState to WAIT, so the following RecvData waits
                    // for the receiver's answer.
                    ret = SendData(sendPackData);
                    if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                    {
                        return ret;
                    }

                    // retryCount counts timeouts and NAKs for the current packet and resets on
                    // ACK; reaching ten aborts.
                    isSyncComplete = false;
                    do
                    {
                        // Each answer wait uses 10 seconds; a timeout resends the same packet.
                        this.commTimeOut = 10 * 1000;    // タイムアウトを１０秒指定
                        ret = RecvData(out tempRecvData);
                        this.commTimeOut = orgCommTimeOut;
                        if (ret == (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_TIMEOUT)
                        {
                            // リトライ回数のチェック
                            cancelCount = 0;
                            ++retryCount;
                            if (retryCount >= 10)
                            {
                                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_TIMEOUT;
                            }
                            // 再送信
                            ret = SendData(sendPackData);
                            if (ret == (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                                continue;
                            return ret;
                        }
                        else if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK || tempRecvData.Length < 1)
                        {
                            // 次の応答を待つ
                            continue;
                        }

                        // Bytes other than ACK, CAN or NAK are ignored and the wait repeats.
                        switch (tempRecvData[0])
                        {
                            case ACK:      // ACKを届いたから次ステップ
                                // An ACK to EOT completes the transfer; an ACK to a block moves on
                                // to the next one.
                                if (sendPackData[0] == EOT)
                                {
                                    // 送信終了して終わる
                                    return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK;
                                }
                                ++blockNo;
                                retryCount = 0;
                                cancelCount = 0;
                                isSyncComplete = true;
                                break;
                            case CAN:      // CAN受信
                                retryCount = 0;
                                ++cancelCount;
                                if (cancelCount >= 2)
                                {
                                    return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                                }
                                break;
                            case NAK:      // NAKﾊﾟｹｯﾄ受け取った場合は、再送信を試みる
                                cancelCount = 0;
                                ++retryCount;
                                if (retryCount >= 10)
                                {
                                    return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                                }
                                ret = SendData(sendPackData);
                                if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                                {
                                    return ret;
                                }
                                break;
                        }
                    } while (isSyncComplete == false);
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged and reported as SENSOR_CANNOT_RECEIVE.
                commLog.OutputStringLog(
                    string.Format("Error SendDataXmodem() Exception {0}", exp.Message));
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
            }
        }

        /// <summary>
        /// 受信処理(ＸＭＯＤＥＭ)
        /// </summary>
        /// <param name="recvData">受信データ</param>
        /// <returns>エラー番号</returns>
        internal int RecvDataXmodem(out byte[] recvData)
        {
            // Receives a CRC-mode XMODEM transfer into a 32768-byte staging buffer, 256 blocks of
            // 128 bytes, and returns the received blocks once the sender has sent EOT twice.
            recvData = new byte[0];

            if (commLog == null)
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG_BUSY;
            // 受信チェック開始(CRCモードのみ)
            try
            {
                // タイムアウト時間
                int orgCommTimeOut = commTimeOut;
                int ret;
                byte[] tempRecvData;
                byte[] tempRecv2Data = new byte[(256 * 128)];
                int retryCount = 0;
                int cancelCount = 0;
                int eotCount = 0;
                bool isFirstTime = true;
                // packNo is the next expected block number; after k blocks it is k + 1, so (packNo
                // - 1) * 128 is both the write offset and the final length.
                byte packNo = 1;
                // 0x43 is ASCII 'C', the request for CRC blocks, sent first and repeated on
                // silence until a block or control byte arrives.
                byte[] sendData = new byte[] { 0x43 };

                // 開始要求
                ret = SendData(sendData);
                if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                {
                    return ret;
                }

                // 受信開始
                while (true)
                {
                    // Each wait lasts 10 seconds, and the configured timeout is restored
                    // afterwards.
                    this.commTimeOut = 10000;       // 受信タイムアウトは１０秒
                    ret = RecvData(out tempRecvData);
                    this.commTimeOut = orgCommTimeOut;
                    if (ret == (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK
                        && tempRecvData.Length >= 1)
                    {
                        switch (tempRecvData[0])
                        {
                            // The first EOT is answered with NAK and the second with ACK, after
                            // which the collected data is returned; 3 blocks yield 384 bytes,
                            // including any zero padding in the last block.
                            case EOT:      // EOTだった
                                isFirstTime = false;
                                retryCount = 0;
                                cancelCount = 0;
                                ++eotCount;
                                if (eotCount >= 2)
                                {
                                    // 受信したデータをリターンデータに入れて終わる
                                    recvData = new byte[(packNo - 1) * 128];
                                    Array.Copy(tempRecv2Data, recvData, recvData.Length);

                                    // ACKを応答して終わる
                                    sendData = new byte[] { ACK };
                                    ret = SendData(sendData);
                                    return ret;     // 成 or 失 終了
                                }
                                // NAK応答
                                sendData = new byte[] { NAK };
                                ret = SendData(sendData);
                                if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                                {
                                    return ret;
                                }
                                break;
                            case SOH:
                                isFirstTime = false;
                                // ブロック(128Byte)の検証
                                if (tempRecvData.Length == 3 + 128 + 2
                                        && (((tempRecvData[133 - 2] << 8) | tempRecvData[133 - 1]) == CreateCRC(tempRecvData, 3, 128))
                                        && tempRecvData[1] == (byte)~(tempRecvData[2]))
                                {
                                    // The expected number is stored and acknowledged; the previous
                                    // number is a repeat and is acknowledged without storing. Any
                                    // other number sends ten CAN bytes and aborts.
                                    if (tempRecvData[1] == packNo
                                        || tempRecvData[1] == packNo - 1)
                                    {
                                        // 正しい受信が出来る
                                        if (tempRecvData[1] == packNo)
                                        {
                                            Array.Copy(tempRecvData, 3, tempRecv2Data, (packNo - 1) * 128, 128);
                                            ++packNo;
                                        }
                                        retryCount = 0;
                                        cancelCount = 0;
                                        eotCount = 0;
                                        // ACK応答
                                        sendData = new byte[] { ACK };
                                        ret = SendData(sendData);
                                        if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                                        {
                                            return ret;
                                        }
                                    }
                                    else
                                    {
                                        // シーケンスエラー
                                        for (int i = 0; i < 10; ++i)
                                        {
                                            sendData = new byte[] { CAN };
                                            SendData(sendData);
                                        }
                                        return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                                    }
                                }
                                else
                                {
                                    // CRC NG
                                    cancelCount = 0;
                                    eotCount = 0;
                                    // Ten bad blocks without a good one in between abort the
                                    // transfer.
                                    ++retryCount;
                                    if (retryCount >= 10)
                                    {
                                        return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                                    }
                                    // NAK
                                    sendData = new byte[] { NAK };
                                    ret = SendData(sendData);
                                    if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                                    {
                                        return ret;
                                    }
                                }
                                break;
                            // Two CANs without an EOT or block in between abort; a single CAN is
                            // answered with NAK.
                            case CAN:
                                isFirstTime = false;
                                retryCount = 0;
                                eotCount = 0;
                                ++cancelCount;
                                if (cancelCount >= 2)
                                {
                                    return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
                                }
                                // NAK応答
                                sendData = new byte[] { NAK };
                                ret = SendData(sendData);
                                if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                                {
                                    return ret;
                                }
                                break;
                            // Unknown first bytes are ignored without counting a retry.
                            default:
                                continue;
                        }
                    }
                    else
                    {
                        // なにもしない状態
                        cancelCount = 0;
                        eotCount = 0;
                        // A failed or empty receive counts as one retry, and ten end with
                        // SENSOR_TIMEOUT; before any data has arrived 'C' is repeated, afterwards
                        // NAK asks for a resend.
                        ++retryCount;
                        if (retryCount >= 10)
                        {
                            return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_TIMEOUT;
                        }
                        if (isFirstTime)
                        {
                            // 最初の開始状態
                            sendData = new byte[] { 0x43 };
                        }
                        else
                        {
                            // 再送要求
                            sendData = new byte[] { NAK };
                        }

                        ret = SendData(sendData);
                        if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                        {
                            // A failed send leaves the loop, and its error is returned below.
                            break;
                        }
                    }
                }
                return ret;
            }
            catch (Exception exp)
            {
                commLog.OutputStringLog(
                    string.Format("Error RecvDataXmodem() Exception {0}", exp.Message));
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_CANNOT_RECEIVE;
            }
        }

        /// <summary>
        /// CRC計算処理
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="startIndex">開始位置</param>
        /// <param name="len">長さ</param>
        /// <returns>CRC</returns>
        private int CreateCRC(byte[] data, int startIndex, int len)
        {
            // CRC-16 with polynomial 0x1021, initial value 0 and no final XOR, each byte taken
            // high bit first. For the single byte 0x01 the value enters as 0x0100, is shifted
            // until bit 15 is set, and the last shift gives 0x1021.
            int crc = 0;
            // 計算
            for (int i = 0; i < len; ++i)
            {
                // Masking with 0xFFFF keeps the running value within 16 bits after every step.
                crc = (crc ^ (data[startIndex + i] << 8)) & 0xFFFF;
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) == 0x8000)
                    {
                        crc = ((crc * 2) ^ 0x1021) & 0xFFFF;
                    }
                    else
                    {
                        crc = (crc * 2) & 0xFFFF;
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// データ通信開始(「READY」待ち)
        /// </summary>
        /// <param name="sendData">送信データ</param>
        /// <returns>エラー番号</returns>
        internal int SendDataAndRecvReady(byte[] sendData)
        {
            // Sends text with the sensor's delimiter, then expects a reply that starts with
            // "READY" once trailing NUL bytes are trimmed; any other reply becomes SENSOR_NG,
            // while receive errors pass through unchanged.
            int ret = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK;
            // データの送信を開始
            ret = SendDataNoProtocol(sendData);
            if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
            {
                return ret;
            }

            // データの受信(READY)
            byte[] tempData;
            // SendDataNoProtocol leaves commandId at -1, so the receive thread delivers the
            // non-STX reply as soon as it arrives.
            ret = RecvData(out tempData);
            if (ret == (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK
                && !Encoding.ASCII.GetString(tempData).TrimEnd('\0').StartsWith("READY"))
            {
                // READYじゃない
                ret = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG;
            }
            return ret;
        }

        /// <summary>
        /// プロトコルの無しのセンサ送信(Write用)
        /// </summary>
        /// <param name="sendData">送信データ</param>
        /// <returns>エラー番号</returns>
        internal int SendDataNoProtocol(byte[] sendData)
        {
            // Appends the delimiter the sensor reports and sends the bytes without framing;
            // reading the delimiter is itself a framed command, so each call costs one extra round
            // trip.
            if (sendData == null)
                return (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG;

            // 通信デリミタを取得する
            int commCode;
            int ret = GetCommDelimtCode(out commCode);
            if (ret != (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK)
                return ret;

            byte[] sendData2 = new byte[0];
            // Code 1 appends LF, 2 appends CR and LF, and 0 or any other value appends CR; "ABC"
            // with code 2 becomes 5 bytes.
            switch (commCode)
            {
                case 0x01: // LF
                    sendData2 = new byte[sendData.Length + 1];
                    Array.Copy(sendData, sendData2, sendData.Length);
                    sendData2[sendData.Length] = LF;
                    break;
                case 0x02: // CR+LF
                    sendData2 = new byte[sendData.Length + 2];
                    Array.Copy(sendData, sendData2, sendData.Length);
                    sendData2[sendData.Length] = CR;
                    sendData2[sendData.Length + 1] = LF;
                    break;
                case 0x00: // CR
                default:
                    sendData2 = new byte[sendData.Length + 1];
                    Array.Copy(sendData, sendData2, sendData.Length);
                    sendData2[sendData.Length] = CR;
                    break;
            }
            // 送信処理
            ret = SendData(sendData2);

            return ret;
        }

        /// <summary>
        /// 通信デリミタ取得
        /// </summary>
        /// <param name="code">通信デリミタ</param>
        /// <returns>エラー番号</returns>
        internal int GetCommDelimtCode(out int code)
        {
            byte[] recvData;
            // code stays 0, which SendDataNoProtocol treats as CR, when the read fails.
            code = 0;
            int ret = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK;

            // 通信デリミタを取得する
            int goki = this.GokiNo;
            // The request carries sysNo, GokiNo and dataType in that order, four hex digits each.
            int dataType = (int)DataType.WORD1;
            int sysNo = 0xa034;
            // On success the payload carries the delimiter code as four hex digits at offset 12 of
            // the data after the header; a failure leaves code at 0 and returns the error.
            ret = SendRecv(this.commId.CmdReadParameter, sysNo, goki, dataType, out recvData);

            // 応答の16進数文字列を数値形式に変換
            if (ret == 0)
                code = Convert.ToInt16(Encoding.ASCII.GetString(recvData, 12, 4), 16);

            return ret;
        }

        /// <summary>
        /// OKチェック処理(Write用)
        /// </summary>
        /// <returns>エラー番号</returns>
        internal int CheckRecvOK()
        {
            // OK受信
            byte[] recvData;
            // Waits for a reply that starts with "OK" once trailing NUL bytes are trimmed; other
            // text becomes SENSOR_NG and receive errors pass through. It waits only if a preceding
            // send set checkRecvState to WAIT.
            int ret = RecvData(out recvData);
            if (ret == (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_OK
                && !Encoding.ASCII.GetString(recvData).TrimEnd('\0').StartsWith("OK"))
            {
                // OKじゃない
                ret = (int)DisplacementSensorSDK.SENSOR_ERROR_LIST.SENSOR_NG;
            }
            return ret;
        }
    }
}
