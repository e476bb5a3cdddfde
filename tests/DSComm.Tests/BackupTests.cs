using System;
using Omron.Evtarel.Modules.DisplacementSensorSDK;
using Xunit;

namespace DSCommTests
{
    /// <summary>Backup and restore over XMODEM.</summary>
    public class BackupTests
    {
        [Fact]
        public void RestoredBackupIsWhatTheNextBackupReturns()
        {
            using (var s = new Session())
            {
                byte[] backup, again;
                Assert.Equal(0, s.Comm.GetBackupData(out backup));
                // A 1920-byte first block followed by eight 1920-byte unit blocks, 17280 bytes in
                // all, on the standard type.
                Assert.Equal(1920 + 8 * 1920, backup.Length);
                // Flips byte 17 of the fourth unit block (offset 7697), so the restore carries a
                // change that the next backup has to show.
                backup[1920 + 3 * 1920 + 17] ^= 0xFF;
                Assert.Equal(0, s.Comm.SetBackupData(backup));
                Assert.Equal(0, s.Comm.GetBackupData(out again));
                Assert.Equal(backup, again);
            }
        }

        [Fact]
        public void BackupOfAnotherModelOrANewerVersionIsRefused()
        {
            using (var s = new Session())
            {
                byte[] backup, after;
                s.Comm.GetBackupData(out backup);
                byte[] otherModel = (byte[])backup.Clone();
                otherModel[2] = 0x40;
                otherModel[1920] ^= 0xFF;
                Assert.Equal((int)ErrorInfo.InvalidParameter, s.Comm.SetBackupData(otherModel));
                byte[] newer = (byte[])backup.Clone();
                newer[5] = 0x21;
                newer[1920] ^= 0xFF;
                Assert.Equal((int)ErrorInfo.InvalidParameter, s.Comm.SetBackupData(newer));
                s.Comm.GetBackupData(out after);
                // Both refused writes left the settings untouched.
                Assert.Equal(backup, after);
            }
        }

        [Fact]
        public void HighPixelTypeUsesLargerUnitBlocks()
        {
            using (var s = new Session("ZW-8"))
            {
                byte[] backup, again;
                Assert.Equal(0, s.Comm.GetBackupData(out backup));
                // 1920 + 8 × 2688 = 23424 bytes; the last byte is flipped so a change at the very
                // end must survive the round trip.
                Assert.Equal(1920 + 8 * 2688, backup.Length);
                backup[backup.Length - 1] ^= 0xFF;
                Assert.Equal(0, s.Comm.SetBackupData(backup));
                s.Comm.GetBackupData(out again);
                Assert.Equal(backup, again);
            }
        }
    }
}
