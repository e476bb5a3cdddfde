/*
 * Wraps one IPv4 TCP connection, with timeouts and keep-alive values read from application
 * settings. Connect must succeed before SendData or RecvData; both share the client and its
 * network stream and report failure through negative codes, -1000 when not connected. DisConnect,
 * also run by Dispose, closes both fields and sets them to null, so Connect can be called again.
 * RecvData collects whatever arrives until the socket reports no pending data and does no message
 * framing of its own.
 */
using System;
using System.Threading;
using System.Net.Sockets;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw
{
    public class TcpComm : IDisposable
    {
        private TcpClient client;
        private NetworkStream netStream;
        protected int sendTimeout { get; set; }
        protected int recvTimeout { get; set; }
        protected int sendDelay { get; set; }
        protected int recvDelay { get; set; }
        protected int keepAliveTime { get; set; }
        protected int keepAliveInterval { get; set; }

        /// <summary>
        /// Copies six settings once at construction, so later changes to the settings do not affect
        /// an existing instance.
        /// </summary>
        public TcpComm()
        {
            sendTimeout = Properties.Settings.Default.TcpSendTimeout;
            recvTimeout = Properties.Settings.Default.TcpRecvTimeout;
            sendDelay = Properties.Settings.Default.TcpSendDelay;
            recvDelay = Properties.Settings.Default.TcpRecvDelay;
            keepAliveTime = Properties.Settings.Default.KeepAliveTime;
            keepAliveInterval = Properties.Settings.Default.KeepAliveInterval;
        }

        #region Dispose
        /// <summary>
        /// No disposed flag is needed: DisConnect nulls what it closes, so repeated Dispose calls
        /// do nothing more. The finalizer path touches no managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free other state(managed objects).
                DisConnect();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~TcpComm()
        {
            Dispose(false);
        }
        #endregion

        public int Connect(string ipAddress, int portNo, int receiveBuffSize)
        {
            try
            {
                // Any earlier connection is closed first, so reconnecting replaces it.
                if (client != null)
                {
                    DisConnect();
                }

                client = new TcpClient(AddressFamily.InterNetwork);
                // Zero or a negative size leaves the client's default receive buffer size.
                if (receiveBuffSize > 0)
                {
                    client.ReceiveBufferSize = receiveBuffSize;
                }
                client.Connect(ipAddress, portNo);
                netStream = client.GetStream();

                // 接続確認
                byte[] val = new byte[sizeof(uint) * 3];
                // Builds the 12 bytes for the KeepAliveValues control code: an enable flag of 1,
                // then keepAliveTime, then keepAliveInterval. Each is a 32-bit value in machine
                // byte order.
                BitConverter.GetBytes((uint)1).CopyTo(val, 0);
                BitConverter.GetBytes((uint)keepAliveTime).CopyTo(val, sizeof(uint));
                BitConverter.GetBytes((uint)keepAliveInterval).CopyTo(val, sizeof(uint) * 2);
                client.Client.SetSocketOption(
                    SocketOptionLevel.Socket,
                    SocketOptionName.KeepAlive,
                    true);
                client.Client.IOControl(IOControlCode.KeepAliveValues, val, null);
            }
            catch (Exception)
            {
                // Any failure, from an unreachable host to the keep-alive call, tears down
                // whatever was built and returns -1, leaving the object disconnected.
                DisConnect();
                return -1;
            }
            return 0;
        }

        public void DisConnect()
        {
            if (netStream != null)
            {
                netStream.Close();
                netStream = null;
            }
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        /// <summary>
        /// Reports only that a client object exists after a successful Connect. It does not check
        /// whether the peer is still reachable.
        /// </summary>
        public bool IsConnect()
        {
            if (client != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns -1000 without a connection, -1 for null data, -100 when the write throws (a send
        /// timeout included) and 0 once all bytes were handed to the stream.
        /// </summary>
        public int SendData(byte[] sendData)
        {
            if ((client == null) || (netStream == null))
            {
                return -1000;
            }

            if (sendData == null)
            {
                return -1;
            }

            try
            {
                netStream.WriteTimeout = sendTimeout;
                netStream.Write(sendData, 0, sendData.Length);
            }
            catch (Exception)
            {
                return -100;
            }

            return 0;
        }

        public int RecvData(out byte[] recvData)
        {
            recvData = new byte[0];
            if ((client == null) || (netStream == null))
            {
                return -1000;
            }

            try
            {
                netStream.ReadTimeout = recvTimeout;
                // Waits recvDelay milliseconds before the first read, giving more of the reply
                // time to arrive and be collected in this one call.
                Thread.Sleep(recvDelay);

                using (System.IO.MemoryStream mem = new System.IO.MemoryStream())
                {
                    Byte[] buff = new Byte[2048];
                    // Reads up to 2048 bytes per pass and loops while more data is already
                    // pending, so 3000 pending bytes are read as 2048, then 952. Bytes that arrive
                    // after the stream reports nothing pending are left for the next call.
                    do
                    {
                        int readSize = 0;
                        try
                        {
                            readSize = netStream.Read(buff, 0, buff.Length);
                            // A zero-byte read means the peer closed the connection. The method
                            // returns -1 and recvData stays empty.
                            if (readSize == 0)
                            {
                                return -1;
                            }
                            mem.Write(buff, 0, readSize);
                        }
                        catch (System.IO.IOException ex)
                        {
                            // Read failures arrive as an IOException. If it wraps a
                            // SocketException with one of the two listed codes, the loop re-checks
                            // DataAvailable and may end with the bytes gathered so far, even none,
                            // and return 0. Other socket codes return -2. Any other inner
                            // exception is rethrown and becomes -100 in the outer catch.
                            if (ex.InnerException.GetType() == typeof(SocketException))
                            {
                                SocketException innerEx = (SocketException)ex.InnerException;
                                if ((innerEx.ErrorCode != 10060) && (innerEx.ErrorCode != 10035))
                                {
                                    return -2;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    } while (netStream.DataAvailable);

                    recvData = mem.ToArray();
                }
            }
            catch (Exception)
            {
                return -100;
            }

            return 0;
        }
    }
}
