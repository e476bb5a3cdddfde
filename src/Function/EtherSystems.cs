/*
 * Reads and writes sensor parameters and runs device commands over the connection held in
 * SensorModel.comm, using the command codes in model.commId. Numeric parameters travel as ASCII
 * hex text: the setters format the value with X2, X4 or X8, and the readers parse the hex digits
 * that start at byte 12 of the reply. Execute requests such as calibration, initialise, save and
 * restart send two command bytes with an empty payload. The software update splits a packed image
 * and pushes its parts by XMODEM between timed execute steps. GetSystemData and SetSystemData skip
 * the command protocol and send plain text lines instead.
 */
using System;
using System.Text;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.Function
{
    /// <summary>
    /// Holds no connection of its own; every request goes through model.comm, so it shares that
    /// link and its timeout settings with any other user of the same SensorModel.
    /// </summary>
    internal class EtherSystems
    {
        private SensorModel model;            // センサモデル情報
        /// <summary>
        /// Reply buffer shared by all methods. Each SendRecv or RecvData call replaces it through
        /// its out argument, so a reply must be parsed before the next request is sent.
        /// </summary>
        private byte[] recvData = new byte[1000];

        /// <summary>
        /// Rejects a null model here, but the methods still check model, comm and commId themselves
        /// because comm and commId can be null on a model that is not null.
        /// </summary>
        internal EtherSystems(SensorModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            this.model = model;
        }

        /// <summary>
        /// The out value stays 0 unless SendRecv returns 0. Convert.ToInt16 with base 16 reads the
        /// four digits as two's complement, so a reply of "FFFF" gives -1 and "7FFF" gives 32767.
        /// </summary>
        internal int GetSensorParameter(int sysNo, out short data)
        {
            data = 0;

            // ErrCommonBadArgument is the status returned here whenever the connection objects or
            // the reply are missing; callers compare against it, so keep the value.
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int goki = model.comm.GokiNo;
            // WORD1 selects the 16-bit parameter form, which carries 4 hex digits; the int and
            // uint overloads use WORD2 with 8 digits.
            int dataType = (int)DataType.WORD1;
            // The read request is built from the parameter number, the goki value of the link and
            // the data type, and SendRecv swaps in a new reply array.
            int result = model.comm.SendRecv(model.commId.CmdReadParameter, sysNo, goki, dataType, out this.recvData);
            if (result == 0)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // The value's four hex characters start at byte 12 of the reply.
                data = Convert.ToInt16(Encoding.ASCII.GetString(this.recvData, 12, 4), 16);
            }

            return result;
        }

        /// <summary>
        /// Same request as the short overload; only the parse differs, so "FFFF" becomes 65535 here
        /// rather than -1.
        /// </summary>
        internal int GetSensorParameter(int sysNo, out ushort data)
        {
            data = 0;

            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int goki = model.comm.GokiNo;
            int dataType = (int)DataType.WORD1;
            int result = model.comm.SendRecv(model.commId.CmdReadParameter, sysNo, goki, dataType, out this.recvData);
            if (result == 0)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                data = Convert.ToUInt16(Encoding.ASCII.GetString(this.recvData, 12, 4), 16);
            }

            return result;
        }

        /// <summary>
        /// Reads eight hex digits using the WORD2 type; as with the short form, "FFFFFFFF" parses
        /// to -1 because Convert.ToInt32 treats the digits as two's complement.
        /// </summary>
        internal int GetSensorParameter(int sysNo, out int data)
        {
            data = 0;

            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int goki = model.comm.GokiNo;
            int dataType = (int)DataType.WORD2;
            int result = model.comm.SendRecv(model.commId.CmdReadParameter, sysNo, goki, dataType, out this.recvData);
            if (result == 0)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                data = Convert.ToInt32(Encoding.ASCII.GetString(this.recvData, 12, 8), 16);
            }

            return result;
        }

        /// <summary>
        /// Unsigned twin of the int overload: "FFFFFFFF" parses to 4294967295.
        /// </summary>
        internal int GetSensorParameter(int sysNo, out uint data)
        {
            data = 0;

            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int goki = model.comm.GokiNo;
            int dataType = (int)DataType.WORD2;
            int result = model.comm.SendRecv(model.commId.CmdReadParameter, sysNo, goki, dataType, out this.recvData);
            if (result == 0)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                data = Convert.ToUInt32(Encoding.ASCII.GetString(this.recvData, 12, 8), 16);
            }

            return result;
        }
        /// <summary>
        /// Turns the hex text after the 12-byte prefix into raw bytes, two characters per byte. On
        /// any failure the out value is an empty array, not null.
        /// </summary>
        internal int GetSensorParameter(int sysNo, out byte[] data)
        {
            data = new byte[0];

            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int goki = model.comm.GokiNo;
            int dataType = (int)DataType.WORD2;
            int result = model.comm.SendRecv(model.commId.CmdReadParameter, sysNo, goki, dataType, out this.recvData);
            if (result == 0)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                // Example: a 20-byte reply gives (20 - 12) / 2 = 4 bytes, read from "1A05FF00" as
                // 0x1A, 0x05, 0xFF, 0x00. If the remainder has an odd length, its last character
                // is dropped by the integer division.
                data = new byte[(this.recvData.Length - 12) / 2];
                for (int i = 0; i < (this.recvData.Length - 12) / 2; i++)
                {
                    data[i] = Convert.ToByte(Encoding.ASCII.GetString(this.recvData, 12 + (i * 2), 2), 16);
                }
            }

            return result;
        }

        /// <summary>
        /// Short form of the writer; it always takes the synchronised path (noSync false).
        /// </summary>
        internal int SetSensorParameter(int sysNo, short data)
        {
            return SetSensorParameter(sysNo, data, false);
        }

        /// <summary>
        /// Sends the value as four uppercase hex digits. Only the status is returned; the reply
        /// left in recvData is not inspected.
        /// </summary>
        internal int SetSensorParameter(int sysNo, short data, bool noSync)
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int result = 0;
            int goki = model.comm.GokiNo;
            int dataType = (int)DataType.WORD1;
            // Negative values are formatted in two's complement, e.g. -2 becomes "FFFE", which the
            // short reader turns back into -2.
            byte[] sendData = Encoding.ASCII.GetBytes(string.Format("{0:X4}", data));
            // When noSync is set, the only change is the extra true argument passed to SendRecv;
            // the command and payload are the same.
            if (noSync)
            {
                result = model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData, true);
            }
            else
            {
                result = model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData);
            }

            return result;
        }

        /// <summary>
        /// Delegates with noSync false, like the short overload.
        /// </summary>
        internal int SetSensorParameter(int sysNo, ushort data)
        {
            return SetSensorParameter(sysNo, data, false);
        }

        /// <summary>
        /// ushort writer: 65535 is sent as "FFFF", and 10 is sent as "000A".
        /// </summary>
        internal int SetSensorParameter(int sysNo, ushort data, bool noSync)
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int result = 0;
            int goki = model.comm.GokiNo;
            int dataType = (int)DataType.WORD1;
            byte[] sendData = Encoding.ASCII.GetBytes(string.Format("{0:X4}", data));
            if (noSync)
            {
                result = model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData, true);
            }
            else
            {
                result = model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData);
            }

            return result;
        }

        /// <summary>
        /// Delegates with noSync false.
        /// </summary>
        internal int SetSensorParameter(int sysNo, int data)
        {
            return SetSensorParameter(sysNo, data, false);
        }

        /// <summary>
        /// 32-bit writer using WORD2; the payload is always eight hex digits.
        /// </summary>
        internal int SetSensorParameter(int sysNo, int data, bool noSync)
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int result = 0;
            int goki = model.comm.GokiNo;
            int dataType = (int)DataType.WORD2;
            // Example: 255 becomes "000000FF" and -1 becomes "FFFFFFFF".
            byte[] sendData = Encoding.ASCII.GetBytes(string.Format("{0:X8}", data));
            if (noSync)
            {
                result = model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData, true);
            }
            else
            {
                result = model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData);
            }

            return result;
        }

        /// <summary>
        /// Delegates with noSync false.
        /// </summary>
        internal int SetSensorParameter(int sysNo, uint data)
        {
            return SetSensorParameter(sysNo, data, false);
        }

        /// <summary>
        /// uint writer; 4294967295 is sent as "FFFFFFFF", the same text the int overload produces
        /// for -1.
        /// </summary>
        internal int SetSensorParameter(int sysNo, uint data, bool noSync)
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int result = 0;
            int goki = model.comm.GokiNo;
            int dataType = (int)DataType.WORD2;
            byte[] sendData = Encoding.ASCII.GetBytes(string.Format("{0:X8}", data));
            if (noSync)
            {
                result = model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData, true);
            }
            else
            {
                result = model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData);
            }

            return result;
        }

        /// <summary>
        /// Raw byte writer. It has no noSync variant, and a null array returns ErrCommonBadArgument
        /// before anything is sent.
        /// </summary>
        internal int SetSensorParameter(int sysNo, byte[] data)
        {
            if (data == null || model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int goki = model.comm.GokiNo;
            int dataType = (int)DataType.WORD2;
            // Each byte becomes two uppercase hex characters, so {0x1A, 0x05} is sent as "1A05";
            // an empty array sends an empty payload.
            byte[] sendData = new byte[data.Length * 2];
            for (int i = 0; i < data.Length; i++)
            {
                byte[] temp = Encoding.ASCII.GetBytes(string.Format("{0:X2}", data[i]));
                sendData[i * 2] = temp[0];
                sendData[(i * 2) + 1] = temp[1];
            }

            return model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData);
        }

        /// <summary>
        /// Sends an execute request whose second command byte is the head number; no data is sent
        /// or parsed.
        /// </summary>
        internal int CalibrationHead(int headNo)
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            byte cmd1 = 160;
            // The cast keeps only the low 8 bits, so a headNo of 256 is sent as 0 and 257 as 1.
            byte cmd2 = (byte)headNo;
            int dataType = 0;
            byte[] sendData = new byte[0];
            return model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
        }

        /// <summary>
        /// Same execute shape as CalibrationHead, but the second byte is the goki value of the link
        /// instead of a caller-supplied number.
        /// </summary>
        internal int InitializeSensorSetting()
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            byte cmd1 = 85;
            byte cmd2 = (byte)model.comm.GokiNo;
            int dataType = 0;
            byte[] sendData = new byte[0];
            return model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
        }

        /// <summary>
        /// Differs from InitializeSensorSetting only in the first command byte; the goki value is
        /// again sent as the second byte.
        /// </summary>
        internal int SaveSensorSettings()
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            byte cmd1 = 87;
            byte cmd2 = (byte)model.comm.GokiNo;
            int dataType = 0;
            byte[] sendData = new byte[0];
            return model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
        }

        /// <summary>
        /// Reads the name parameter as hex-encoded UTF-16 bytes and decodes them into a string. A
        /// name shorter than the field comes back without its zero padding.
        /// </summary>
        internal int GetSensorName(out string sensorName)
        {
            sensorName = string.Empty;

            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int sysNo = 41168;
            int goki = model.comm.GokiNo;
            int dataType = 32784;
            int result = model.comm.SendRecv(model.commId.CmdReadParameter, sysNo, goki, dataType, out this.recvData);
            if (result == 0)
            {
                if (this.recvData == null)
                {
                    return ErrInfo.ErrCommonBadArgument;
                }

                byte[] dataByte = new byte[(this.recvData.Length - 12) / 2];
                for (int i = 0; i < dataByte.Length; i++)
                {
                    dataByte[i] = Convert.ToByte(Encoding.ASCII.GetString(this.recvData, 12 + (i * 2), 2), 16);
                }

                // Encoding.Unicode is UTF-16 little-endian. For example, the bytes 41 00 42 00 00
                // 00 decode to "AB\0", and TrimEnd removes the padding null.
                sensorName = Encoding.Unicode.GetString(dataByte).TrimEnd('\0');
            }

            return result;
        }

        /// <summary>
        /// Writes the name as the reverse of GetSensorName: UTF-16 bytes, each sent as two hex
        /// characters in a fixed 64-character payload.
        /// </summary>
        internal int SetSensorName(string sensorName)
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // A null name throws here instead of returning a status. ErrAppFileReadBadParam is the
            // status used for input out of range.
            if (sensorName.Length > 16) // 最長16文字まで
            {
                return ErrInfo.ErrAppFileReadBadParam;
            }

            int sysNo = 41168;
            int goki = model.comm.GokiNo;
            int dataType = 32784;
            // 64 characters hold 32 bytes, the UTF-16 size of 16 code units. Prefilling with '0'
            // pads unused space with zero bytes, which GetSensorName trims.
            byte[] sendData = new byte[32 * 2];
            for (int i = 0; i < sendData.Length; i++)
            {
                sendData[i] = 48; // '0'
            }

            // string.Length counts UTF-16 code units, so the check above keeps this array at 32
            // bytes or fewer. For example, "AB" gives 41 00 42 00, which is written as "41004200"
            // followed by 56 '0' characters.
            byte[] sensorNameByte = Encoding.Unicode.GetBytes(sensorName);
            for (int i = 0; i < sensorNameByte.Length; i++)
            {
                byte[] temp = Encoding.ASCII.GetBytes(string.Format("{0:X2}", sensorNameByte[i]));
                Array.Copy(temp, 0, sendData, i * 2, temp.Length);
            }

            return model.comm.SendRecv(model.commId.CmdWriteParameter, sysNo, goki, dataType, sendData, out this.recvData);
        }

        /// <summary>
        /// Reads parameter 41163 through the ushort overload and widens it, so mode is always
        /// between 0 and 65535 on success and stays 0 on failure.
        /// </summary>
        internal int GetRunMode(out int mode)
        {
            mode = 0;
            ushort data;
            int result = GetSensorParameter(41163, out data);
            if (result == 0)
            {
                mode = data;
            }

            return result;
        }

        /// <summary>
        /// The ushort cast wraps out-of-range input: 65537 is written as 1, and -1 is written as
        /// 65535.
        /// </summary>
        internal int SetRunMode(int mode)
        {
            return SetSensorParameter(41163, (ushort)mode);
        }

        /// <summary>
        /// Sends the restart request with 0 as the second byte, not the goki value.
        /// </summary>
        internal int RestartSensor()
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            byte cmd1 = 83;
            byte cmd2 = 0;
            int dataType = 0;
            byte[] sendData = new byte[0];
            int result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
            if (result == 0)
            {
                // DisConnect is called only after a successful request; on failure the connection
                // is left as it was.
                model.comm.DisConnect();
            }

            return result;
        }

        /// <summary>
        /// Runs the update with noRecvDeleyTime forced to 1, then puts back both comm settings.
        /// This restore is needed because UpdateSensorSoftSub leaves commTimeOut at whatever its
        /// last step set.
        /// </summary>
        internal int UpdateSensorSoft(byte[] data)
        {
            if (model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            int orgCommTimeOut = model.comm.commTimeOut;
            int orgNoRecvDeleyTime = model.comm.noRecvDeleyTime;
            model.comm.noRecvDeleyTime = 1;
            int result = UpdateSensorSoftSub(data);
            model.comm.commTimeOut = orgCommTimeOut;
            model.comm.noRecvDeleyTime = orgNoRecvDeleyTime;
            return result;
        }

        /// <summary>
        /// Image layout: bytes 0-11 hold three sizes (header, boot, main) as 8-digit packed
        /// decimal, and byte 12 chooses where the payload starts. The main part is pushed first if
        /// present; then the header and boot parts are pushed if both are present. The first
        /// non-zero status ends the sequence.
        /// </summary>
        private int UpdateSensorSoftSub(byte[] data)
        {
            if (data == null || model == null || model.comm == null || model.commId == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            // 13 bytes is the least that holds the three size fields and the selector byte read
            // below.
            if (data.Length < 13)
            {
                return ErrInfo.ErrAppFileReadBadParam;
            }

            // Each nibble is one decimal digit, high nibble first. For example, bytes 00 01 23 45
            // give 0*10000000 + 0*1000000 + 0*100000 + 1*10000 + 2*1000 + 3*100 + 4*10 + 5 =
            // 12345.
            int headerSize = (((data[0] >> 4) & 0x0f) * 10000000) + ((data[0] & 0x0f) * 1000000) + (((data[1] >> 4) & 0x0f) * 100000) + ((data[1] & 0x0f) * 10000) + (((data[2] >> 4) & 0x0f) * 1000) + ((data[2] & 0x0f) * 100) + (((data[3] >> 4) & 0x0f) * 10) + (data[3] & 0x0f);
            int bootDataSize = (((data[4] >> 4) & 0x0f) * 10000000) + ((data[4] & 0x0f) * 1000000) + (((data[5] >> 4) & 0x0f) * 100000) + ((data[5] & 0x0f) * 10000) + (((data[6] >> 4) & 0x0f) * 1000) + ((data[6] & 0x0f) * 100) + (((data[7] >> 4) & 0x0f) * 10) + (data[7] & 0x0f);
            int mainDataSize = (((data[8] >> 4) & 0x0f) * 10000000) + ((data[8] & 0x0f) * 1000000) + (((data[9] >> 4) & 0x0f) * 100000) + ((data[9] & 0x0f) * 10000) + (((data[10] >> 4) & 0x0f) * 1000) + ((data[10] & 0x0f) * 100) + (((data[11] >> 4) & 0x0f) * 10) + (data[11] & 0x0f);
            // A zero selector means the parts begin at offset 32; any other value means offset 48.
            int offset = (data[12] == 0) ? 32 : 48;
            // The file must be exactly offset plus the three sizes. For example, with offset 32
            // and sizes 100, 200 and 300, data.Length must be 632, or nothing is sent.
            if ((offset + headerSize + bootDataSize + mainDataSize) != data.Length)
            {
                return ErrInfo.ErrAppFileReadBadParam;
            }

            byte[] headerData = new byte[headerSize];
            byte[] bootData = new byte[bootDataSize];
            byte[] mainData = new byte[mainDataSize];
            Array.Copy(data, offset, headerData, 0, headerData.Length);
            Array.Copy(data, offset + headerSize, bootData, 0, bootData.Length);
            Array.Copy(data, offset + headerSize + bootDataSize, mainData, 0, mainData.Length);
            int result = 0;

            // An image with mainDataSize 0 skips this whole block. If header or boot is also 0,
            // the method returns 0 without sending anything.
            if (mainDataSize > 0)
            {
                byte cmd1 = 90;
                byte cmd2 = 0;
                int dataType = 1;
                byte[] sendData = new byte[0];
                // Each step sets its own commTimeOut before SendRecv. The values differ per step,
                // and the caller restores the original afterwards.
                model.comm.commTimeOut = 10000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                // The fixed Thread.Sleep pauses between steps block the calling thread; the whole
                // update can take minutes.
                System.Threading.Thread.Sleep(5000);
                cmd1 = 91;
                cmd2 = 0;
                dataType = 1;
                sendData = new byte[0];
                model.comm.commTimeOut = 30000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(2000);
                cmd1 = 80;
                cmd2 = 32;
                dataType = 0;
                sendData = new byte[0];
                model.comm.commTimeOut = 150000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(2000);
                cmd1 = 81;
                cmd2 = 32;
                dataType = 0;
                sendData = new byte[0];
                model.comm.commTimeOut = 10000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(2000);
                // Each part follows the same pattern: execute 80 and 81 with one second byte (32
                // for main, 0 for header, 16 for boot), then the XMODEM transfer, then execute 84
                // with that same byte.
                result = model.comm.SendDataXmodem(mainData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(1000);
                cmd1 = 84;
                cmd2 = 32;
                dataType = 0;
                sendData = new byte[0];
                model.comm.commTimeOut = 600000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }
            }

            // Header and boot are written as a pair, so the block runs only when both sizes are
            // positive.
            if (headerSize > 0 && bootDataSize > 0)
            {
                System.Threading.Thread.Sleep(2000);
                byte cmd1 = 90;
                byte cmd2 = 0;
                int dataType = 0;
                byte[] sendData = new byte[0];
                model.comm.commTimeOut = 10000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                // The link is re-established after the first request of this phase, before any of
                // the following steps are sent.
                result = model.comm.ReConnect(10000);
                if (result != 0)
                {
                    return result;
                }

                cmd1 = 80;
                cmd2 = 0;
                dataType = 0;
                sendData = new byte[0];
                model.comm.commTimeOut = 150000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(2000);
                cmd1 = 81;
                cmd2 = 0;
                dataType = 80;
                sendData = new byte[0];
                model.comm.commTimeOut = 10000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(2000);
                // The header part is sent with second byte 0 and the boot part with 16. Both use
                // data type 80 on the 81 step, where the main part used 0.
                result = model.comm.SendDataXmodem(headerData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(1000);
                cmd1 = 84;
                cmd2 = 0;
                dataType = 0;
                sendData = new byte[0];
                model.comm.commTimeOut = 30000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(1000);
                cmd1 = 80;
                cmd2 = 16;
                dataType = 0;
                sendData = new byte[0];
                model.comm.commTimeOut = 600000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(2000);
                cmd1 = 81;
                cmd2 = 16;
                dataType = 80;
                sendData = new byte[0];
                model.comm.commTimeOut = 10000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(2000);
                result = model.comm.SendDataXmodem(bootData);
                if (result != 0)
                {
                    return result;
                }

                System.Threading.Thread.Sleep(1000);
                cmd1 = 84;
                cmd2 = 16;
                dataType = 0;
                sendData = new byte[0];
                model.comm.commTimeOut = 30000;
                result = model.comm.SendRecv(model.commId.CmdExecRequest, cmd1, cmd2, dataType, sendData, out this.recvData);
                // The status of the final step is returned directly.
                return result;
            }

            return result;
        }

        /// <summary>
        /// Sends the text "YG n" without the command protocol and reads back a decimal number. It
        /// needs only model.comm, so commId is not checked.
        /// </summary>
        internal int GetSystemData(int dataNo, out int value)
        {
            value = 0;

            if (model == null || model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            string sHeadData = $"YG {dataNo}";
            int result = model.comm.SendDataNoProtocol(Encoding.ASCII.GetBytes(sHeadData));
            if (result == 0)
            {
                result = model.comm.RecvData(out this.recvData);
                if (result == 0)
                {
                    if (this.recvData == null)
                    {
                        return ErrInfo.ErrCommonBadArgument;
                    }

                    // A reply that starts with the bytes 0x45 0x52 is reported as
                    // ErrAppFileReadBadParam instead of being parsed.
                    if (this.recvData.Length >= 2 && this.recvData[0] == 0x45 && this.recvData[1] == 0x52)
                    {
                        return ErrInfo.ErrAppFileReadBadParam;
                    }

                    // Trailing NUL, CR and LF are stripped, so "123\r\n" becomes 123. Text that is
                    // not a decimal number makes Convert.ToInt32 throw rather than return a
                    // status.
                    string tmp = Encoding.ASCII.GetString(this.recvData).TrimEnd('\0', '\r', '\n');
                    value = Convert.ToInt32(tmp);
                }
            }

            return result;
        }

        /// <summary>
        /// Sends "YS n value" as plain text; for example, dataNo 5 and value -3 are sent as "YS 5
        /// -3".
        /// </summary>
        internal int SetSystemData(int dataNo, int value)
        {
            if (model == null || model.comm == null)
            {
                return ErrInfo.ErrCommonBadArgument;
            }

            string sHeadData = $"YS {dataNo} {value}";
            int result = model.comm.SendDataNoProtocol(Encoding.ASCII.GetBytes(sHeadData));
            if (result == 0)
            {
                // Success depends on CheckRecvOK after the send; no reply value is parsed.
                result = model.comm.CheckRecvOK();
            }

            return result;
        }
    }
}
