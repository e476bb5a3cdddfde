/*
 * Transfers whole settings blocks (system, bank or head data) between the sensor and byte arrays.
 * Each public method only builds a text command and passes it to one of two private helpers. Each
 * helper sends the command, waits for a ready signal, moves the block by XMODEM, and then waits
 * for an OK reply, stopping at the first non-zero status.
 */
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using System.Text;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.Function
{
    internal class EtherTransfer
    {
        private SensorModel model;            // センサモデル情報
        private byte[] recvData = new byte[1000];

        internal EtherTransfer(SensorModel model)
        {
            this.model = model;
        }

        internal int GetSensorSystemData(out byte[] sysData)
        {
            string commandData = "#00 SYSSAVE";
            return GetSensorData(commandData, out sysData);
        }

        internal int GetSensorBankData(int bankNo, out byte[] bankData)
        {
            string commandData = $"#00 BANKSAVE {bankNo}";
            return GetSensorData(commandData, out bankData);
        }

        internal int GetSensorHeadData(int headNo, out byte[] headData)
        {
            string commandData = $"CG {headNo}";
            return GetSensorData(commandData, out headData);
        }

        internal int SetSensorSystemData(byte[] sysData)
        {
            string commandData = "#00 SYSLOAD";
            return SetSensorData(commandData, sysData);
        }

        internal int SetSensorBankData(int bankNo, byte[] bankData)
        {
            // Concatenation gives the same text as the interpolation in GetSensorBankData, e.g.
            // "#00 BANKLOAD 3".
            string commandData = "#00 BANKLOAD " + bankNo;
            return SetSensorData(commandData, bankData);
        }

        internal int SetSensorHeadData(int headNo, byte[] headData)
        {
            string commandData = "CS " + headNo;
            return SetSensorData(commandData, headData);
        }

        /// <summary>
        /// The out array is empty unless RecvDataXmodem fills it. A successful status needs the
        /// ready signal, the XMODEM receive and the final OK to all return 0.
        /// </summary>
        private int GetSensorData(string command, out byte[] data)
        {
            data = new byte[0];

            // 送信要求
            byte[] sendData = Encoding.ASCII.GetBytes(command);
            int result = model.comm.SendDataAndRecvReady(sendData);
            if (result == 0)
            {
                // データ受信
                result = model.comm.RecvDataXmodem(out data);
                if (result == 0)
                {
                    // SYSSAVE、BANKSAVE a 期待OK受信 CR期待OK受信
                    result = model.comm.CheckRecvOK();
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of GetSensorData: the XMODEM send happens only after the ready signal, and the OK
        /// check only after the send succeeds.
        /// </summary>
        private int SetSensorData(string command, byte[] data)
        {
            int result = model.comm.SendDataAndRecvReady(Encoding.ASCII.GetBytes(command));

            if (result == 0)
            {
                result = model.comm.SendDataXmodem(data);
                if (result == 0)
                {
                    // SYSLOAD、BANKLOAD a 受信期待OK受信
                    result = model.comm.CheckRecvOK();
                }
            }

            return result;
        }
    }
}
