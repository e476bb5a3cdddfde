/*
 * Manages the connection to a sensor through model.comm and reads identifying data from it:
 * product type, version, model string, head model, MAC address and head serial number.
 * ConnectSensor opens the link, reads the type and then the version, and drops the link if either
 * read fails. The caller's disconnect callback is held in a field and fired through
 * DelegateDisConnect. Parameter reads send CmdReadParameter with an address, the unit number from
 * comm.GokiNo and a size, then decode the reply after a 12-byte header as pairs of ASCII hex
 * digits. Status-returning methods give 0 on success and leave their out values empty on failure.
 */
using System;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using Omron.Evtarel.Modules.DisplacementSensorSDK.Properties;
using System.Text;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.Function
{
    //接続、切断、センサ情報取得クラス（イーサ用）
    internal class EtherInitial
    {
        /// <summary>
        /// Required; the constructor throws ArgumentNullException for null.
        /// </summary>
        private SensorModel model;          //SDK内で使用する定数・データ系クラス
        /// <summary>
        /// Callback stored by ConnectSensor and cleared after it has been called once.
        /// </summary>
        private DisConnectDelegate disConnectMethod;    //センサ切断メソッドデリゲート

        /// <summary>
        /// Reply buffer shared by all reads. Each SendRecv replaces it through its out parameter,
        /// so the field always holds the latest reply.
        /// </summary>
        private byte[] recvData = new byte[1000];     //返信受信データ格納エリア

        //コンストラクタ
        //引数:model SensorModelのインスタンス
        internal EtherInitial(SensorModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            this.model = model;
        }

        //センサとの接続
        // 引数:
        //   ipAddress       IPアドレス
        //   portNo          ポート番号
        //   rcvBuffSize     コントローラの受信バッファサイズ
        //   typeName        製品名(センサ情報)
        //   version         バージョン(バージョン情報)
        //   method          センサ切断メソッドデリゲート
        internal int ConnectSensor(byte[] ipAddress, int portNo, int rcvBuffSize, out string typeName, out string version, DisConnectDelegate method)
        {
            typeName = string.Empty;
            version = string.Empty;

            if ((model == null) || (model.comm == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // 切断メソッドの格納
            disConnectMethod = method;

            // モデルに設定 
            int retVal = model.comm.ConnectSensor(ipAddress, portNo, rcvBuffSize, DelegateDisConnect);
            // Type and version are read only after the link is up, and the version only if the
            // type read succeeded. The first nonzero code is the one returned.
            if (retVal == 0)
            {
                // TypeNameを取得してモデルに設定
                retVal = GetSensorType(out typeName);

                if (retVal == 0)
                {
                    // Versionを取得してモデルに設定
                    retVal = GetSensorVersion(out version);
                }
                // A failed read after a successful connect closes the link again, so a failed
                // ConnectSensor does not leave the sensor connected. typeName or version may then
                // stay empty.
                if (retVal != 0)
                {
                    // エラー発生時は、切断
                    model.comm.DisConnect();
                }
            }
            // Without a comm object the method returns before the callback is stored, so an
            // earlier callback stays in place.
            return retVal;
        }

        // 切断メソッドのデリゲート
        private void DelegateDisConnect()
        {
            // 設定してあるデリゲートメソッドの呼び出し
            if (disConnectMethod != null)
            {
                // デリゲート呼び出し
                disConnectMethod();
                // Clearing the field means later disconnect notifications do nothing until
                // ConnectSensor stores a new callback.
                disConnectMethod = null;
            }
        }

        //接続確認
        internal bool IsConnect()
        {
            if ((model == null) || (model.comm == null))
            {
                return false;
            }

            return model.comm.IsConnect();
        }

        //センサ切断
        internal int DisConnectSensor()
        {
            if ((model == null) || (model.comm == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Returns 0 whether or not a link was open, so calling it twice is harmless.
            if (model.comm.IsConnect())
            {
                model.comm.DisConnect();
            }

            return 0;
        }

        //通信タイムアウト取得
        internal int GetCommTimeOutValue()
        {
            if ((model == null) || (model.comm == null))
            {
                // Without a comm object the configured default receive timeout is reported instead
                // of an error code.
                return Settings.Default.CommRecvTimeout;
            }

            return model.comm.commTimeOut;
        }

        //通信タイムアウト設定
        //引数:
        //  value      通信タイムアウト値
        internal int SetCommTimeOutValue(int value)
        {
            if ((model == null) || (model.comm == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // The value is stored as given, with no range check.
            model.comm.commTimeOut = value;

            return 0;
        }

        //センサモデル取得
        //引数:
        //  model      センサモデル
        internal int GetSensorModel(out string model)
        {
            model = string.Empty;            //センサモデル
            // The out parameter shadows the field, so the field is reached as this.model here.
            if ((this.model == null) || (this.model.comm == null) || (this.model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int ret = this.model.comm.SendRecv(this.model.commId.CmdReadInfomation, out recvData);

            if (ret == 0)
            {
                if (recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // The whole reply is taken as ASCII with trailing NULs removed; no header is
                // skipped in this read.
                model = Encoding.ASCII.GetString(recvData).TrimEnd((char)0x00);
            }

            return ret;
        }

        //クイッククラスタセンサ機種取得
        //引数:
        //  typeName   製品名
        internal int GetSensorType(out string typeName)
        {
            typeName = string.Empty;     //センサタイプ名
            if ((model == null) || (model.comm == null) || (model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int ret = model.comm.SendRecv(model.commId.CmdReadProperty, out recvData);        //機種情報読出し

            if (ret == 0)
            {
                if (recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // Only the first 10 bytes are used as the type name, and nothing is trimmed. A
                // reply shorter than 10 bytes makes GetString throw.
                typeName = Encoding.ASCII.GetString(recvData, 0, 10);
            }

            return ret;
        }

        //クイッククラスタセンサバージョン取得
        //引数:
        //  version    クイッククラスタセンサバージョン
        internal int GetSensorVersion(out string version)
        {
            int ret = GetSensorLongVersion(out version);

            if (ret == 0)
            {
                // Keeps only the first three characters of the long version, e.g. "ABCDE" becomes
                // "ABC".
                version = version.Remove(3);
            }

            return ret;
        }

        //クイッククラスタセンサバージョン取得
        //引数:
        //  version    クイッククラスタセンサバージョン
        internal int GetSensorLongVersion(out string version)
        {
            version = string.Empty;
            int adr;            //パラメータアドレス
            int unitNo;         //UnitNo.
            int size;           //読出しデータサイズ
            int ret;            //関数戻り値

            if ((model == null) || (model.comm == null) || (model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            adr = 40997;
            unitNo = model.comm.GokiNo;
            size = (int)DataType.WORD3;

            ret = model.comm.SendRecv(model.commId.CmdReadParameter, adr, unitNo, size, out recvData);     //バージョン読出し
            if (ret == 0)
            {
                if (recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // Unlike the other parameter reads, the hex-digit pairs after the 12-byte header
                // are taken in reverse order: the last pair in the reply becomes the first.
                byte[] byteData = new byte[recvData.Length - 12 + 1];
                for (int i = 0; i < (recvData.Length - 12) / 2; ++i)
                {
                    // Pair i is copied from the end, e.g. with payload pairs "AA", "BB", "CC" the
                    // array becomes "CCBBAA".
                    byteData[i * 2] = recvData[recvData.Length - 2 - i * 2];
                    byteData[i * 2 + 1] = recvData[recvData.Length - 1 - i * 2];
                }
                byteData[byteData.Length - 1] = 0x00;

                byte[] byte16 = new byte[byteData.Length / 2];
                for (int i = 0; i < byte16.Length; ++i)
                {
                    // Each reordered pair is parsed as one hex byte, so the example above yields
                    // 0xCC, 0xBB, 0xAA.
                    byte16[i] = Convert.ToByte(Encoding.ASCII.GetString(byteData, i * 2, 2), 16);
                }

                // The bytes are ASCII text; trailing NULs are removed.
                version = Encoding.ASCII.GetString(byte16).TrimEnd((char)0);
            }

            return ret;
        }

        //形式読み出し
        //引数:
        //  headModel      形式
        internal int GetHeadModel(out string headModel)
        {
            headModel = string.Empty;        //センサーヘッド形式
            int adr;            //パラメータアドレス
            int unitNo;         //UnitNo.
            int size;           //読出しデータサイズ
            int ret;            //関数戻り値

            if ((model == null) || (model.comm == null) || (model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Same decoding as GetHeadSerialNo, only with another address and a larger size.
            adr = 41005;
            unitNo = model.comm.GokiNo;
            size = (int)DataType.WORD8;

            ret = model.comm.SendRecv(model.commId.CmdReadParameter, adr, unitNo, size, out recvData);
            if (ret == 0)
            {
                if (recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // Hex-digit pairs after the 12-byte header become one byte each, e.g. "41" gives
                // 0x41.
                byte[] byte16 = new byte[(recvData.Length - 12) / 2];
                for (int i = 0; i < byte16.Length; i++)
                {
                    byte16[i] = Convert.ToByte(Encoding.ASCII.GetString(recvData, 12 + i * 2, 2), 16);
                }
                headModel = Encoding.ASCII.GetString(byte16).TrimEnd((char)0);
            }

            return ret;
        }

        //Mac-Address読み出し
        //引数:
        //  macAddress      MacAddress
        internal int GetSensorMacAddress(out byte[] macAddress)
        {
            // An empty array, not null, is returned when the read fails.
            macAddress = new byte[0];

            int adr;            //パラメータアドレス
            int unitNo;         //UnitNo.
            int size;           //読出しデータサイズ
            int ret;            //関数戻り値

            if ((model == null) || (model.comm == null) || (model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            adr = 41004;
            unitNo = model.comm.GokiNo;
            size = (int)DataType.WORD3;

            ret = model.comm.SendRecv(model.commId.CmdReadParameter, adr, unitNo, size, out recvData);
            if (ret == 0)
            {
                if (recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // The MAC address is returned as the raw decoded bytes, one per hex pair, with no
                // text decoding or trimming.
                macAddress = new byte[(recvData.Length - 12) / 2];
                for (int i = 0; i < macAddress.Length; i++)
                {
                    macAddress[i] = Convert.ToByte(Encoding.ASCII.GetString(recvData, 12 + i * 2, 2), 16);
                }
            }

            return ret;
        }

        //シリアルNo.読み出し
        //引数:
        //  headSerialNo      シリアルNo.
        internal int GetHeadSerialNo(out string headSerialNo)
        {
            headSerialNo = string.Empty;     //センサーヘッドシリアル番号

            int adr;            //パラメータアドレス
            int unitNo;         //UnitNo.
            int size;           //読出しデータサイズ
            int ret;            //関数戻り値

            if ((model == null) || (model.comm == null) || (model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            adr = 41003;
            unitNo = model.comm.GokiNo;
            size = (int)DataType.WORD3;

            ret = model.comm.SendRecv(model.commId.CmdReadParameter, adr, unitNo, size, out recvData);
            if (ret == 0)
            {
                if (recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // Hex-digit pairs after the 12-byte header become bytes, which are then read as
                // ASCII with trailing NULs removed.
                byte[] byte16 = new byte[(recvData.Length - 12) / 2];
                for (int i = 0; i < byte16.Length; i++)
                {
                    byte16[i] = Convert.ToByte(Encoding.ASCII.GetString(recvData, 12 + i * 2, 2), 16);
                }
                headSerialNo = Encoding.ASCII.GetString(byte16).TrimEnd((char)0);
            }

            return ret;
        }
    }
}
