/*
 * Reads waveform data over the second connection and the raw image over the first, for the
 * standard and the high-pixel type. The standard type returns MeasureWaveData with 256 points, and
 * the high-pixel type returns MeasureWaveData2 with 1024 points. Each type refuses the other
 * overload with NotSupported.
 */
using System.Linq;
using Omron.Evtarel.Modules.DisplacementSensorSDK;
using Xunit;

namespace DSCommTests
{
    /// <summary>Waveform (second connection) and raw image (first connection).</summary>
    public class WaveDataTests
    {
        [Fact]
        public void WaveformAndRawImageOnTheStandardType()
        {
            using (var s = new Session())
            {
                // Bank 5 is active, so BankNo reads 4, and area A2 reads AreaNo 1: both count from
                // 0.
                s.Comm.ChangeActiveBank(DSComm.Bank.B5);
                MeasureWaveData wave, image;
                Assert.Equal(0, s.Comm.GetMeasureWaveData(DSComm.Area.A2, out wave));
                Assert.Equal(1, wave.AreaNo);
                Assert.Equal(4, wave.BankNo);
                Assert.InRange(wave.Task2Result, 20000, 20009);
                Assert.Equal(256, wave.WaveDatas.Length);
                // The waveform's peak is in the second half (index 128–255), and the raw image's
                // is in the first half (0–127).
                Assert.InRange(wave.WaveDatas.ToList().IndexOf(wave.WaveDatas.Max()), 128, 255);

                Assert.Equal(0, s.Comm.GetRawImageData(DSComm.Area.A1, out image));
                Assert.Equal(0, image.AreaNo);
                Assert.Equal(256, image.WaveDatas.Length);
                Assert.InRange(image.WaveDatas.ToList().IndexOf(image.WaveDatas.Max()), 0, 127);

                MeasureWaveData2 wave2;
                // The standard type refuses both MeasureWaveData2 calls and leaves the result
                // null.
                Assert.Equal((int)ErrorInfo.NotSupported, s.Comm.GetMeasureWaveData(DSComm.Area.A1, out wave2));
                Assert.Equal((int)ErrorInfo.NotSupported, s.Comm.GetRawImageData(DSComm.Area.A1, out wave2));
                Assert.Null(wave2);
            }
        }

        [Fact]
        public void WaveformAndRawImageOnTheHighPixelType()
        {
            using (var s = new Session("ZW-8"))
            {
                MeasureWaveData2 wave, image;
                Assert.Equal(0, s.Comm.GetMeasureWaveData(DSComm.Area.A1, out wave));
                Assert.Equal(0, wave.AreaNo);
                Assert.InRange(wave.Task4Result, 40000, 40009);
                Assert.Equal(1024, wave.WaveDatas.Length);
                // The high-pixel waveform peaks at exactly 4000 across its 1024 points.
                Assert.Equal(4000, wave.WaveDatas.Max());

                Assert.Equal(0, s.Comm.GetRawImageData(DSComm.Area.A2, out image));
                Assert.Equal(1, image.AreaNo);
                Assert.Equal(1024, image.WaveDatas.Length);

                MeasureWaveData wave1;
                // The high-pixel type in turn refuses the MeasureWaveData overloads.
                Assert.Equal((int)ErrorInfo.NotSupported, s.Comm.GetMeasureWaveData(DSComm.Area.A1, out wave1));
                Assert.Equal((int)ErrorInfo.NotSupported, s.Comm.GetRawImageData(DSComm.Area.A1, out wave1));
            }
        }
    }
}
