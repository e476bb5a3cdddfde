using System.Net;
using System.Net.Sockets;
using System.Threading;
using ControllerStub;
using Omron.Evtarel.Modules.DisplacementSensorSDK;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper;
using Xunit;

namespace DSCommTests
{
    /// <summary>Controller information, restart and settings; framing errors.</summary>
    public class ControllerInfoTests
    {
        [Fact]
        public void ReadsVersionSerialAndError()
        {
            using (var s = new Session(error: 7))
            {
                string version, serial;
                ushort error;
                Assert.Equal(0, s.Comm.GetSoftwareVersion(out version));
                Assert.Equal("01.20", version);
                Assert.Equal(0, s.Comm.GetSensorSerialNumber(out serial));
                Assert.Equal("SN0001", serial);
                Assert.Equal(0, s.Comm.GetError(out error));
                Assert.Equal(7, error);
            }
        }

        [Fact]
        public void SensorNameIsWrittenAndReadBackUpToSixteenCharacters()
        {
            using (var s = new Session())
            {
                string name;
                // Non-ASCII characters must survive the write and the read-back.
                Assert.Equal(0, s.Comm.SetSensorName("ライン1-sensor"));
                Assert.Equal(0, s.Comm.GetSensorName(out name));
                Assert.Equal("ライン1-sensor", name);
                Assert.Equal(0, s.Comm.SetSensorName("0123456789ABCDEF"));
                // Sixteen characters are accepted; the seventeenth makes the controller refuse the
                // write with ERR_PARAM, and the stored name stays the sixteen-character one.
                Assert.Equal(CommErr.ERR_PARAM, s.Comm.SetSensorName("0123456789ABCDEFG"));
                s.Comm.GetSensorName(out name);
                Assert.Equal("0123456789ABCDEF", name);
            }
        }

        [Fact]
        public void RestartBringsBackTheSavedSettings()
        {
            using (var s = new Session())
            {
                string name;
                s.Comm.SetSensorName("saved");
                Assert.Equal(0, s.Comm.SaveSettings());
                s.Comm.SetSensorName("unsaved");
                Assert.Equal(0, s.Comm.RebootController());
                // A reboot drops the connection, so it has to be opened again.
                Assert.Equal(string.Empty, s.Comm.HardwareType);
                Assert.Equal(0, s.Comm.Open(Session.Loopback, null));
                s.Comm.GetSensorName(out name);
                // The reboot restored the saved name, not the later unsaved one.
                Assert.Equal("saved", name);
            }
        }

        [Fact]
        public void InitializeAndFactorySettingReturnToDefaults()
        {
            using (var s = new Session())
            {
                string name;
                s.Comm.SetSensorName("first");
                s.Comm.SaveSettings();
                // Resets the current settings to empty, but the saved copy is untouched, so after
                // a reboot the name "first" is back.
                Assert.Equal(0, s.Comm.InitializeSetting());
                s.Comm.GetSensorName(out name);
                Assert.Equal(string.Empty, name);
                s.Comm.RebootController();
                s.Comm.Open(Session.Loopback, null);
                s.Comm.GetSensorName(out name);
                Assert.Equal("first", name);

                // Factory reset also clears the saved copy, so the name is empty even after a
                // reboot.
                Assert.Equal(0, s.Comm.ReturnToFactorySetting());
                s.Comm.RebootController();
                s.Comm.Open(Session.Loopback, null);
                s.Comm.GetSensorName(out name);
                Assert.Equal(string.Empty, name);
            }
        }

        [Theory]
        [InlineData("1001", CommErr.ERR_PARAM, false)]
        [InlineData("2204", CommErr.ERR_RUN_MODE, false)]
        [InlineData("1001", CommErr.ERR_PARAM, true)]
        public void NonzeroResponseCodeIsAnError(string responseCode, int expected, bool unreadableFrameFirst)
        {
            var listener = new TcpListener(IPAddress.Loopback, 9600);
            listener.Start();
            var answer = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    int b;
                    // Skips the client's first command up to its ETX, then one more byte that
                    // follows it.
                    while ((b = stream.ReadByte()) >= 0 && b != Controller.ETX) { }
                    stream.ReadByte();
                    if (unreadableFrameFirst)
                    {
                        // A frame whose command field is not hex must be dropped, not kept in
                        // front of the reply.
                        byte[] unreadable = Controller.Frame("ZZZZ", "0000", new byte[0]);
                        stream.Write(unreadable, 0, unreadable.Length);
                        Thread.Sleep(300);
                    }
                    // Replies with command 0503 and the response code under test; Open must return
                    // the matching error.
                    byte[] reply = Controller.Frame("0503", responseCode, new byte[0]);
                    stream.Write(reply, 0, reply.Length);
                    // Keeps the connection open long enough for the client to read the reply
                    // before the socket closes.
                    Thread.Sleep(500);
                }
            }) { IsBackground = true };
            answer.Start();
            try
            {
                using (var comm = new DSComm(DSComm.Version.ZW2))
                {
                    Assert.Equal(expected, comm.Open(Session.Loopback, null));
                }
                // Joining makes a failure or hang in the answering thread end the test here.
                answer.Join();
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
