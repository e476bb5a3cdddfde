/*
 * Checks high-speed data: one block at a time, or a stream handed to a callback until stopped.
 * Each test first calls PreStartHighSpeedDataCommunication with four output flags and two counts.
 * AssertBlock then checks every block's layout and the flags that Timing ON sets. The argument
 * checks run on an unopened DSComm, so they must fail before anything is sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Omron.Evtarel.Modules.DisplacementSensorSDK;
using Xunit;

namespace DSCommTests
{
    /// <summary>High-speed data, streamed and single.</summary>
    public class HighSpeedTests
    {
        /// <summary>
        /// Selects outputs 1 and 2 of the four.
        /// </summary>
        private static readonly bool[] OutputsOneAndTwo = { true, true, false, false };

        private static void AssertBlock(List<FlowData> block)
        {
            // Two selected outputs times four samples each: 8 entries.
            Assert.Equal(2 * 4, block.Count);
            for (int i = 0; i < block.Count; i++)
            {
                FlowData d = block[i];
                // Entries alternate between output 0 and output 1, and bits 4–5 of InforState
                // repeat that output number.
                Assert.Equal((uint)(i % 2), d.OutNo);
                Assert.Equal(d.OutNo, (uint)((d.InforState >> 4) & 0x03));
                // Output 0 reads 10000–10009 and output 1 reads 20000–20009; for example entry 3
                // belongs to output 1.
                Assert.InRange(d.MeasureData, 10000 * (i % 2 + 1), 10000 * (i % 2 + 1) + 9);
                Assert.True(d.Timing);
                Assert.Equal(0x80, d.Indicator & 0x80);
                Assert.False(d.LEDOff);
                Assert.True(d.Enable);
                Assert.Equal(0x08, d.InputButton & 0x08);
                Assert.Equal(0, d.UnitState);
            }
        }

        [Fact]
        public void StreamDeliversBlocksUntilStopped()
        {
            using (var s = new Session())
            {
                var blocks = new List<List<FlowData>>();
                // Timing must be ON before streaming so that every entry's Timing flag is true.
                s.Comm.Timing(DSComm.Flag.ON);
                Assert.Equal(0, s.Comm.PreStartHighSpeedDataCommunication(OutputsOneAndTwo, 4, 4));
                Assert.Equal(0, s.Comm.StartHighSpeedDataCommunication(list => { lock (blocks) blocks.Add(list); }));
                Assert.True(Session.WaitFor(() => { lock (blocks) return blocks.Count >= 3; }));
                Assert.Equal(0, s.Comm.StopHighSpeedDataCommunication());
                // The count is taken right after Stop; 300 ms later it must be the same, so no
                // callback fires once Stop has returned.
                int stopped;
                lock (blocks) stopped = blocks.Count;
                Thread.Sleep(300);
                lock (blocks)
                {
                    Assert.Equal(stopped, blocks.Count);
                    blocks.ForEach(AssertBlock);
                }
            }
        }

        [Fact]
        public void SingleReturnsOneBlock()
        {
            using (var s = new Session())
            {
                List<FlowData> block;
                s.Comm.Timing(DSComm.Flag.ON);
                // The last argument, 4, gives the four entries per output that AssertBlock
                // expects.
                Assert.Equal(0, s.Comm.PreStartHighSpeedDataCommunication(OutputsOneAndTwo, 0, 4));
                Assert.Equal(0, s.Comm.SingleHighSpeedDataCommunication(out block));
                AssertBlock(block);
            }
        }

        [Fact]
        public void PreStartChecksItsArguments()
        {
            using (var comm = new DSComm(DSComm.Version.ZW2))
            {
                int invalid = (int)ErrorInfo.InvalidParameter;
                // Refused: a null or three-element flag array, a first count outside 0–65535, and
                // a second count that is negative or above 128.
                Assert.Equal(invalid, comm.PreStartHighSpeedDataCommunication(null, 0, 1));
                Assert.Equal(invalid, comm.PreStartHighSpeedDataCommunication(new bool[3], 0, 1));
                Assert.Equal(invalid, comm.PreStartHighSpeedDataCommunication(OutputsOneAndTwo, -1, 1));
                Assert.Equal(invalid, comm.PreStartHighSpeedDataCommunication(OutputsOneAndTwo, 65536, 1));
                Assert.Equal(invalid, comm.PreStartHighSpeedDataCommunication(OutputsOneAndTwo, 0, -1));
                Assert.Equal(invalid, comm.PreStartHighSpeedDataCommunication(OutputsOneAndTwo, 0, 129));
            }
        }
    }
}
