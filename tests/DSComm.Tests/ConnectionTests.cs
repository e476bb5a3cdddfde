using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ControllerStub;
using Omron.Evtarel.Modules.DisplacementSensorSDK;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper;
using Xunit;

namespace DSCommTests
{
    /// <summary>Connecting, the disconnect notice, timeouts and DSComm.ini.</summary>
    public class ConnectionTests
    {
        [Fact]
        public void OpenCloseAndOpenAgain()
        {
            using (var s = new Session())
            {
                Assert.StartsWith("ZW-7", s.Comm.HardwareType);
                Assert.Equal(0, s.Comm.Close());
                // Close clears HardwareType, and Open must be called again before any command.
                Assert.Equal(string.Empty, s.Comm.HardwareType);
                Assert.Equal(0, s.Comm.Open(Session.Loopback, null));
                Assert.StartsWith("ZW-7", s.Comm.HardwareType);
            }
        }

        [Fact]
        public void OpenRefusesAnAddressThatIsNotFourBytesAndReportsNoListener()
        {
            using (var comm = new DSComm(DSComm.Version.ZW2))
            {
                // Only a four-byte address is accepted; three bytes and null are both refused
                // before any connect attempt.
                Assert.Equal((int)ErrorInfo.InvalidParameter, comm.Open(new byte[] { 127, 0, 0 }, null));
                Assert.Equal((int)ErrorInfo.InvalidParameter, comm.Open(null, null));
                // No controller is listening here, so the connect itself fails with ERR_CONNECT
                // rather than a parameter error.
                Assert.Equal(CommErr.ERR_CONNECT, comm.Open(Session.Loopback, null));
                Assert.Equal(string.Empty, comm.HardwareType);
            }
        }

        [Fact]
        public void TimeoutIsSetInsideItsRangeOnly()
        {
            using (var comm = new DSComm(DSComm.Version.ZW2))
            {
                int timeout;
                Assert.Equal(0, comm.GetTimeOutValue(out timeout));
                // A fresh DSComm starts at 10000.
                Assert.Equal(10000, timeout);
                Assert.Equal(0, comm.SetTimeOutValue(600000));
                Assert.Equal(0, comm.SetTimeOutValue(10000));
                // The accepted range is 10000 to 600000 inclusive; 9999 and 600001 are refused,
                // and the value stays at the last good one (10000).
                Assert.Equal((int)ErrorInfo.InvalidParameter, comm.SetTimeOutValue(9999));
                Assert.Equal((int)ErrorInfo.InvalidParameter, comm.SetTimeOutValue(600001));
                comm.GetTimeOutValue(out timeout);
                Assert.Equal(10000, timeout);
                Assert.Equal(0, comm.SetTimeOutValue(25000));
                comm.GetTimeOutValue(out timeout);
                Assert.Equal(25000, timeout);
            }
        }

        [Fact]
        public void HighPixelTypeGetsFourTimesTheDefaultTimeout()
        {
            using (var s = new Session("ZW-8"))
            {
                int timeout;
                s.Comm.GetTimeOutValue(out timeout);
                // Four times the 10000 default: 40000.
                Assert.Equal(40000, timeout);
            }
        }

        [Fact]
        public void DroppedConnectionNotifiesOnceAndCloses()
        {
            using (var s = new Session(open: false))
            {
                int calls = 0;
                Assert.Equal(0, s.Comm.Open(Session.Loopback, () => Interlocked.Increment(ref calls)));
                s.Controller.DropConnections();
                // The client notices the drop by itself and clears HardwareType without being
                // asked.
                Assert.True(Session.WaitFor(() => s.Comm.HardwareType == string.Empty));
                // Waits a little longer so that a second, late callback would be counted.
                Thread.Sleep(300);
                Assert.Equal(1, calls);
            }
        }

        [Fact]
        public void IniFileMovesThePortsAndTurnsOnTheLog()
        {
            // The ini file is looked for beside the DSComm assembly.
            string ini = Path.GetDirectoryName(typeof(DSComm).Assembly.Location) + "/DSComm.ini";
            // One second earlier, so that coarse file timestamps still count the new log as
            // written after the start.
            DateTime start = DateTime.Now.AddSeconds(-1);
            File.WriteAllText(ini, "portNo1 = 19600\nportNo2=19602\nOUTPUT_LOG\n");
            // The controller listens only on the ports from the ini, so a successful Open proves
            // those ports were used.
            var controller = new Controller { Port1 = 19600, Port2 = 19602 };
            try
            {
                controller.Start();
                using (var comm = new DSComm(DSComm.Version.ZW2))
                {
                    Assert.Equal(0, comm.Open(Session.Loopback, null));
                    Assert.Equal(0, comm.Close());
                }
            }
            finally
            {
                File.Delete(ini);
                controller.Dispose();
            }
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Any log under local application data whose name ends in the loopback address and
            // that was written during this test; the newest is taken.
            var log = new DirectoryInfo(folder).GetFiles("DSComm_*_127.0.0.1.log", SearchOption.AllDirectories)
                .Where(f => f.LastWriteTime >= start).OrderBy(f => f.LastWriteTime).LastOrDefault();
            Assert.NotNull(log);
            // The log is read as UTF-16.
            string text = File.ReadAllText(log.FullName, Encoding.Unicode);
            Assert.Contains("Open", text);
            Assert.Contains("Close", text);
        }
    }
}
