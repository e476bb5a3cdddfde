using System;
using Omron.Evtarel.Modules.DisplacementSensorSDK;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper;
using Xunit;

namespace DSCommTests
{
    /// <summary>Measurement control, system data, readings and banks.</summary>
    public class TextCommandTests
    {
        /// <summary>
        /// Returns the value in the task's own slot; (int)T2 is 1, so T2 reads values[1].
        /// </summary>
        private static int Reading(DSComm comm, DSComm.Task task)
        {
            int[] values;
            Assert.Equal(0, comm.GetMeasurementValue(task, out values));
            return values[(int)task];
        }

        [Fact]
        public void ReadingsOfOneTaskAndOfAll()
        {
            using (var s = new Session())
            {
                int[] values;
                Assert.Equal(0, s.Comm.GetMeasurementValue(DSComm.Task.T2, out values));
                // Asking for one task fills only that task's slot; the others stay 0.
                Assert.Equal(0, values[0]);
                Assert.InRange(values[1], 20000, 20009);
                Assert.Equal(0, s.Comm.GetMeasurementValue(DSComm.Task.ALL, out values));
                for (int t = 0; t < 4; t++) Assert.InRange(values[t], 10000 * (t + 1), 10000 * (t + 1) + 9);

                int[] judgements;
                Assert.Equal(0, s.Comm.GetJudgementValue(DSComm.Task.T1, out judgements));
                // For one task only its own judgement is set; with ALL the other tasks report 2.
                Assert.Equal(new[] { 1, 0, 0, 0 }, judgements);
                Assert.Equal(0, s.Comm.GetJudgementValue(DSComm.Task.ALL, out judgements));
                Assert.Equal(new[] { 1, 2, 2, 2 }, judgements);
            }
        }

        [Fact]
        public void ZeroResetAndLightControlChangeTheReadings()
        {
            using (var s = new Session())
            {
                Assert.Equal(0, s.Comm.ZeroReset(DSComm.Flag.ON, DSComm.Task.T3));
                // A zero reset brings only T3 to near 0; T1 keeps its reading.
                Assert.InRange(Reading(s.Comm, DSComm.Task.T3), -9, 9);
                Assert.InRange(Reading(s.Comm, DSComm.Task.T1), 10000, 10009);
                // OFF with ALL undoes the zero reset, so T3 reads 30000–30009 again.
                Assert.Equal(0, s.Comm.ZeroReset(DSComm.Flag.OFF, DSComm.Task.ALL));
                Assert.InRange(Reading(s.Comm, DSComm.Task.T3), 30000, 30009);

                Assert.Equal(0, s.Comm.TurnLight(DSComm.Flag.OFF));
                // With the light off, a reading comes back as int.MaxValue.
                Assert.Equal(int.MaxValue, Reading(s.Comm, DSComm.Task.T1));
                Assert.Equal(0, s.Comm.TurnLight(DSComm.Flag.ON));
                Assert.InRange(Reading(s.Comm, DSComm.Task.T1), 10000, 10009);

                Assert.Equal(0, s.Comm.Timing(DSComm.Flag.ON));
                Assert.Equal(0, s.Comm.Reset(DSComm.Flag.OFF));
                Assert.Equal(0, s.Comm.ClearMemory());
                Assert.Equal(0, s.Comm.CalibrateSensor());
            }
        }

        [Fact]
        public void SystemDataIsReadBackAndAnUnknownNumberIsRefused()
        {
            using (var s = new Session())
            {
                int value;
                // A negative value must round-trip.
                Assert.Equal(0, s.Comm.SetSystemData(12, -345));
                Assert.Equal(0, s.Comm.GetSystemData(12, out value));
                Assert.Equal(-345, value);
                // Number 13 is refused by the controller with ERR_PARAM.
                Assert.Equal(CommErr.ERR_PARAM, s.Comm.GetSystemData(13, out value));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void OtherDelimitersEndCommandsAndReplies(int delimiter)
        {
            // Delimiter settings 1 and 2 change what ends commands and replies; reading and
            // writing must still work.
            using (var s = new Session(delimiter: delimiter))
            {
                int[] values;
                int value;
                Assert.Equal(0, s.Comm.GetMeasurementValue(DSComm.Task.ALL, out values));
                Assert.InRange(values[3], 40000, 40009);
                Assert.Equal(0, s.Comm.SetSystemData(1, 77));
                Assert.Equal(0, s.Comm.GetSystemData(1, out value));
                Assert.Equal(77, value);
            }
        }

        [Fact]
        public void BankDataFollowsTheActiveBank()
        {
            using (var s = new Session())
            {
                int value;
                DSComm.Bank bank;
                Assert.Equal(0, s.Comm.SetBankData(1, 5, -1234));
                Assert.Equal(0, s.Comm.GetBankData(1, 5, out value));
                Assert.Equal(-1234, value);

                Assert.Equal(0, s.Comm.ChangeActiveBank(DSComm.Bank.B3));
                Assert.Equal(0, s.Comm.GetActiveBank(out bank));
                Assert.Equal(DSComm.Bank.B3, bank);
                s.Comm.GetBankData(1, 5, out value);
                // The new active bank B3 holds its own default 0 for the same item.
                Assert.Equal(0, value);

                // Copies B1 into B3, so B3 now reads -1234.
                Assert.Equal(0, s.Comm.CopyBank(DSComm.Bank.B1, DSComm.Bank.B3));
                s.Comm.GetBankData(1, 5, out value);
                Assert.Equal(-1234, value);

                // Only the current bank (B3) goes back to 0; B1 still holds -1234.
                Assert.Equal(0, s.Comm.InitializeCurrentBankSetting());
                s.Comm.GetBankData(1, 5, out value);
                Assert.Equal(0, value);
                s.Comm.ChangeActiveBank(DSComm.Bank.B1);
                s.Comm.GetBankData(1, 5, out value);
                Assert.Equal(-1234, value);
            }
        }
    }
}
