/*
 * Performs bank operations on the sensor reached through model.comm: clearing all banks, copying
 * one bank to another, reading and writing a bank's name, and switching or querying the active
 * bank. Clear, copy and name access go through SendRecv with command identifiers from
 * model.commId. Switching and querying instead send bare ASCII text with SendDataNoProtocol and
 * then read the reply. Each method returns an int status where 0 means success, and returns
 * ErrCommonBadArgument instead of throwing when the model or its comm parts are missing. Every
 * reply lands in the shared recvData field, which the next call overwrites.
 */
using System;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using System.Text;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.Function
{
    //バンク操作クラス（イーサ用）
    internal class EtherBank
    {
        /// <summary>
        /// Required; the constructor throws ArgumentNullException for null, and the methods reach
        /// comm and, for parameter commands, commId through it.
        /// </summary>
        private SensorModel model;          //SDK内で使用する定数・データ系クラス

        /// <summary>
        /// Reply buffer shared by all methods. Each SendRecv or RecvData call replaces it through
        /// its out parameter, so the preallocated 1000 bytes are only a starting value and the
        /// field always holds the latest reply.
        /// </summary>
        private byte[] recvData = new byte[1000];     //返信受信データ格納エリア

        //コンストラクタ
        //引数:model SensorModelのインスタンス
        internal EtherBank(SensorModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            this.model = model;
        }

        //全バンククリア
        internal int ClearBank()
        {
            byte id;             //命令書式
            byte unitNo;         //GokiNo.
            int adr;             //バンクNo.clear
            byte[] writeData;    //書込みデータ

            // Missing model or comm parts give ErrCommonBadArgument instead of an exception.
            if ((model == null) || (model.comm == null) || (model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Clearing takes no address or payload: address 0 and an empty write array go out with
            // command id 0x58 as an execution request.
            id = 0x58;
            unitNo = (byte)model.comm.GokiNo;
            adr = 0;
            writeData = new byte[0];
            if (writeData == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            return model.comm.SendRecv(model.commId.CmdExecRequest, id, unitNo, adr, writeData, out recvData);
        }

        //現在のバンクを他のバンクにコピー
        // 引数:
        //   srcBankNo   コピー元のバンクNo.
        //   dstBankNo   コピー先のバンクNo.
        internal int CopyBank(int srcBankNo, int dstBankNo)
        {
            byte id;                //命令書式
            byte unitNo;            //GokiNo.
            int adr;                //コピー元とコピー先のバンク
            byte[] writeData;       //書込みデータ

            if ((model == null) || (model.comm == null) || (model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Copy uses the same execution request path as ClearBank, differing only in the id and
            // in carrying both bank numbers in the address.
            id = 0x5C;
            unitNo = (byte)model.comm.GokiNo;
            // Source bank goes above the low eight bits and destination into them, e.g. src 1, dst
            // 3 gives 0x0103 = 259. The two stay apart only while dstBankNo is below 256.
            adr = (srcBankNo << 8) | dstBankNo;
            writeData = new byte[0];
            if (writeData == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            return model.comm.SendRecv(model.commId.CmdExecRequest, id, unitNo, adr, writeData, out recvData);
        }

        //バンク名称取得
        // 引数:
        //   bankNo      取得するバンクNo.
        //   bankName    バンク名称
        internal int GetBankName(int bankNo, out string bankName)
        {
            bankName = string.Empty;
            int adr;            //パラメータアドレス
            int unitNo;         //GokiNo.
            int size;           //読出しサイズ
            int ret;            //関数返信データ
            byte[] byte16;         //バイト配列
            if ((model == null) || (model.comm == null) || (model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // Each bank has its own name parameter at 41184 plus the bank number, e.g. bank 3
            // reads address 41187. SetBankName uses the same address and size, so a name written
            // there reads back here.
            adr = 41184 + bankNo;
            unitNo = model.comm.GokiNo;
            size = 32784;

            ret = model.comm.SendRecv(model.commId.CmdReadParameter, adr, unitNo, size, out recvData);
            if (ret == 0)
            {
                if (recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // The payload starts after a 12-byte header and holds two ASCII hex digits per
                // byte, so a 76-byte reply gives (76 - 12) / 2 = 32 bytes.
                byte16 = new byte[(recvData.Length - 12) / 2];
                for (int i = 0; i < byte16.Length; i++)
                {
                    byte16[i] = Convert.ToByte(Encoding.ASCII.GetString(recvData, 12 + i * 2, 2), 16);
                }
                // The bytes are UTF-16 little-endian text, e.g. "4100" decodes to 'A'. Trailing
                // NUL characters left by zero padding are trimmed.
                bankName = Encoding.Unicode.GetString(byte16).TrimEnd((char)0);
            }

            return ret;
        }

        //バンク名称設定
        // 引数:
        //   bankNo      設定するバンクNo.
        //   bankName    設定するバンク名称
        internal int SetBankName(int bankNo, string bankName)
        {
            int adr;                    //パラメータアドレス
            int unitNo;                 //GokiNo.
            int size;                   //読出デサイズ
            byte[] writeData;           //書込データ

            if ((model == null) || (model.comm == null) || (model.commId == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // At most 16 characters: 16 UTF-16 characters make 32 bytes, which become exactly the
            // 64 hex characters of writeData.
            if (bankName.Length > 0x10)
            {
                return ErrInfo.ErrAppFileReadBadParam;
            }

            adr = 41184 + bankNo;
            unitNo = model.comm.GokiNo;
            size = 32784;

            writeData = new byte[64];
            if (writeData == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            byte[] asciiData;
            // Unused positions stay '0', so a short name ends in "00" pairs that read back as NUL
            // characters and are trimmed by GetBankName.
            for (int i = 0; i < writeData.Length; i++)
            {
                writeData[i] = 0x30; //30h埋め
            }
            asciiData = Encoding.Unicode.GetBytes(bankName);
            // Each byte becomes two uppercase hex digits at position i * 2, e.g. 'A' gives bytes
            // 0x41, 0x00 and writes "4100".
            for (int i = 0; i < asciiData.Length; ++i)
            {
                byte[] bData = Encoding.ASCII.GetBytes(String.Format("{0:X2}", asciiData[i]));
                Array.Copy(bData, 0, writeData, i * 2, bData.Length);
            }

            return model.comm.SendRecv(model.commId.CmdWriteParameter, adr, unitNo, size, writeData, out recvData);
        }

        //バンク切換え命令
        // 引数:
        //   bankNo      切り替え先のバンクNo.
        internal int ChangeActiveBank(int bankNo)
        {
            string cmd;          //実行コマンド文字列
            int ret;             //関数の戻り値

            if ((model == null) || (model.comm == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // The bank number is formatted as decimal text, e.g. bank 3 sends "BS 3".
            cmd = string.Format("BS {0}", bankNo);

            ret = model.comm.SendDataNoProtocol(Encoding.ASCII.GetBytes(cmd));
            if (ret == 0)
            {
                // The reply is checked only after a successful send; a send error is returned
                // unchanged.
                ret = model.comm.CheckRecvOK();
            }

            return ret;
        }

        //バンク番号取得
        // 引数:
        //   bankNo      設定されているバンクNo.
        internal int GetActiveBank(out int bankNo)
        {
            bankNo = 0;
            string cmd;          //実行コマンド文字列
            int ret;             //関数の戻り値

            if ((model == null) || (model.comm == null))
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            cmd = "BG";

            ret = model.comm.SendDataNoProtocol(Encoding.ASCII.GetBytes(cmd));
            if (ret == 0)
            {
                ret = model.comm.RecvData(out recvData);
                if (ret == 0)
                {
                    if (recvData == null)
                    {
                        return ErrInfo.ErrCommonBadArgument;
                    }

                    // A reply under two bytes or starting with "ER" is reported as
                    // ErrAppFileReadBadParam, and bankNo stays 0.
                    if (recvData.Length < 2)
                    {
                        return ErrInfo.ErrAppFileReadBadParam;
                    }
                    else if ((recvData[0] == 'E') && (recvData[1] == 'R'))
                    {
                        return ErrInfo.ErrAppFileReadBadParam;
                    }
                    else
                    {
                        // The reply is decimal text followed by NUL, CR or LF characters, e.g.
                        // "2\r\n" gives bank 2. Text that is not a number makes Convert.ToInt32
                        // throw FormatException.
                        string tRecvData = Encoding.ASCII.GetString(recvData).TrimEnd((char)0x00, (char)0x0D, (char)0x0A);
                        bankNo = Convert.ToInt32(tRecvData);

                    }
                }
            }
            return ret;
        }
    }
}
