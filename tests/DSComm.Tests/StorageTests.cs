using System.Linq;
using Omron.Evtarel.Modules.DisplacementSensorSDK;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper;
using Xunit;

namespace DSCommTests
{
    /// <summary>Internal storage, in text and in binary form.</summary>
    public class StorageTests
    {
        /// <summary>Stores two labels: five samples, then three.</summary>
        private static void StoreTwoLabels(DSComm comm)
        {
            int status, count;
            // While storage runs, status reads 1.
            Assert.Equal(0, comm.StartStorage(10, 5));
            Assert.Equal(0, comm.GetStorageStatus(out status, out count));
            Assert.Equal(1, status);
            Assert.Equal(0, comm.StopStorage());
            // The false argument keeps the first run, so its five samples stay as label 1 and
            // these three become label 2.
            Assert.Equal(0, comm.StartStorage(10, 3, false));
            Assert.Equal(0, comm.StopStorage());
        }

        /// <summary>One run after a clearing start has no labels; a range past 0 reads it.</summary>
        private static void ReadRangeOfOneRun(DSComm comm)
        {
            int status, count, labels;
            int[] all, range;
            // A clearing start: the old labels are gone and this run of six has none.
            Assert.Equal(0, comm.StartStorage(10, 6));
            Assert.Equal(0, comm.StopStorage());
            Assert.Equal(0, comm.GetStorageStatus(out status, out count, out labels));
            Assert.Equal(new[] { 6, 0 }, new[] { count, labels });
            Assert.Equal(0, comm.GetStorageData(DSComm.Out.O1, out all));
            // Start 2, count 3: the same as all[2], all[3] and all[4].
            Assert.Equal(0, comm.GetStorageData(DSComm.Out.O1, 2, 3, out range));
            Assert.Equal(all.Skip(2).Take(3), range);
        }

        [Fact]
        public void EveryFormReadsWhatWasStored()
        {
            using (var s = new Session())
            {
                StoreTwoLabels(s.Comm);
                int status, count, labels;
                Assert.Equal(0, s.Comm.GetStorageStatus(out status, out count, out labels));
                // Stopped (0), 5 + 3 = 8 samples, 2 labels.
                Assert.Equal(new[] { 0, 8, 2 }, new[] { status, count, labels });
                Assert.Equal(0, s.Comm.GetStorageStatus(2, out status, out count));
                Assert.Equal(3, count);

                int[] all, range, label, labelRange;
                Assert.Equal(0, s.Comm.GetStorageData(DSComm.Out.O1, out all));
                Assert.Equal(8, all.Length);
                Assert.All(all, v => Assert.InRange(v, 10000, 10009));
                // Start 0, count 7: every sample but the last.
                Assert.Equal(0, s.Comm.GetStorageData(DSComm.Out.O1, 0, 7, out range));
                Assert.Equal(all.Take(7), range);

                int[][] byLabel;
                Assert.Equal(0, s.Comm.GetStorageData(DSComm.Out.O1, out byLabel));
                // Index 0 holds label 1; the slot after the last label stays null.
                Assert.Equal(all.Take(5), byLabel[0]);
                Assert.Equal(all.Skip(5), byLabel[1]);
                Assert.Null(byLabel[2]);

                Assert.Equal(0, s.Comm.GetStorageData(DSComm.Out.O2, 2, out label));
                Assert.Equal(3, label.Length);
                Assert.All(label, v => Assert.InRange(v, 20000, 20009));
                // Label 2 from its index 1, count 2: the last two of its three values.
                Assert.Equal(0, s.Comm.GetStorageData(DSComm.Out.O2, 2, 1, 2, out labelRange));
                Assert.Equal(label.Skip(1), labelRange);
                // Label 3 does not exist, so the controller refuses it with ERR_PARAM; this is not
                // the local InvalidParameter check.
                Assert.Equal(CommErr.ERR_PARAM, s.Comm.GetStorageStatus(3, out status, out count));
                Assert.Equal(CommErr.ERR_PARAM, s.Comm.GetStorageData(DSComm.Out.O2, 3, out label));

                Assert.Equal(0, s.Comm.ClearMemory());
                s.Comm.GetStorageStatus(out status, out count);
                Assert.Equal(0, count);
                ReadRangeOfOneRun(s.Comm);
            }
        }

        [Fact]
        public void BinaryFormatReadsTheSameValues()
        {
            using (var s = new Session(format: 1))
            {
                StoreTwoLabels(s.Comm);
                int[] all;
                int[][] byLabel;
                Assert.Equal(0, s.Comm.GetStorageData(DSComm.Out.O4, out all));
                Assert.Equal(8, all.Length);
                Assert.All(all, v => Assert.InRange(v, 40000, 40009));
                Assert.Equal(0, s.Comm.GetStorageData(DSComm.Out.O4, out byLabel));
                Assert.Equal(all.Skip(5), byLabel[1]);
                ReadRangeOfOneRun(s.Comm);
            }
        }

        [Fact]
        public void RangesAreCheckedBeforeAnythingIsSent()
        {
            using (var comm = new DSComm(DSComm.Version.ZW2))
            {
                int invalid = (int)ErrorInfo.InvalidParameter, status, count;
                int[] data;
                // Interval 0–1000 and a count of 1–2000000 are the limits for StartStorage.
                Assert.Equal(invalid, comm.StartStorage(-1, 1));
                Assert.Equal(invalid, comm.StartStorage(1001, 1));
                Assert.Equal(invalid, comm.StartStorage(0, 0));
                Assert.Equal(invalid, comm.StartStorage(0, 2000001));
                // The label number must be at least 1 and below 16777216.
                Assert.Equal(invalid, comm.GetStorageStatus(0, out status, out count));
                Assert.Equal(invalid, comm.GetStorageStatus(16777216, out status, out count));
                Assert.Equal(invalid, comm.GetStorageData(DSComm.Out.O1, 0, out data));
                Assert.Equal(invalid, comm.GetStorageData(DSComm.Out.O1, -1, 1, out data));
                // A start of 2000000 is refused even with a count of one, and a count of zero is
                // refused too.
                Assert.Equal(invalid, comm.GetStorageData(DSComm.Out.O1, 2000000, 1, out data));
                Assert.Equal(invalid, comm.GetStorageData(DSComm.Out.O1, 0, 0, out data));
                // Label 1, start 0, count 2000001: over the count limit.
                Assert.Equal(invalid, comm.GetStorageData(DSComm.Out.O1, 1, 0, 2000001, out data));
            }
        }
    }
}
