using System;
using System.Threading;
using ControllerStub;
using Omron.Evtarel.Modules.DisplacementSensorSDK;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSCommTests
{
    /// <summary>A controller stand-in on the default ports, and a DSComm opened on it.</summary>
    internal sealed class Session : IDisposable
    {
        internal static readonly byte[] Loopback = { 127, 0, 0, 1 };
        internal readonly Controller Controller;
        internal readonly DSComm Comm;

        internal Session(string type = "ZW-7", int delimiter = 0, int format = 0, int error = 0, bool open = true)
        {
            Controller = new Controller { HardwareType = type, Delimiter = delimiter, StorageFormat = format, SystemError = error };
            Controller.Start();
            Comm = new DSComm(DSComm.Version.ZW2);
            int ret = open ? Comm.Open(Loopback, null) : 0;
            if (ret != 0) Dispose();
            Assert.Equal(0, ret);
        }

        /// <summary>Waits up to five seconds for a condition that another thread makes true.</summary>
        internal static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        public void Dispose()
        {
            Comm.Dispose();
            Controller.Dispose();
        }
    }
}
