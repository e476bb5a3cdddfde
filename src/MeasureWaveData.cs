/*
 * Public, read-only snapshot of a waveform header, built inside the SDK from one of two header
 * structures. The WaveDataHeader_148 constructor copies every header field, including bank number,
 * masking range, measurement period, current or voltage output, absolute distance and the four
 * task results, resolutions and limits. The WaveDataHeader_124 constructor copies only the area,
 * received-light, pixel, range and axis positions and the two light settings, so every other
 * property keeps its default of zero. All properties have private setters except WaveDatas, whose
 * internal setter lets code in this assembly attach the sample array after construction. Neither
 * constructor sets it, so it is null until then.
 */
using System;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK
{
    /// <summary>
    /// 計測波形データ
    /// </summary>
    public class MeasureWaveData
    {
        /// <summary>
        /// 構造体から計測波形データクラスのコンストラクタ(ZW-5000)
        /// </summary>
        /// <param name="waveData">計測波形データ構造体</param>
        internal MeasureWaveData(WaveDataHeader_148 waveData)
        {
            // Only this constructor sets BankNo; an object built from WaveDataHeader_124 reports
            // bank 0.
            this.BankNo = waveData.BankNo;

            // AreaMode and AreaNo are copied unchanged by both constructors, so they can be
            // compared across objects whichever header they came from.
            this.AreaMode = waveData.AreaMode;
            this.AreaNo = waveData.AreaNo;

            // The four received-light values, like the four pixel values below, are copied in
            // header order from 1st to 4th with no conversion.
            this.RecivedLight1 = waveData.RecivedLight1;
            this.RecivedLight2 = waveData.RecivedLight2;
            this.RecivedLight3 = waveData.RecivedLight3;
            this.RecivedLight4 = waveData.RecivedLight4;

            this.MeasurementValuePIX1 = waveData.MeasurementValuePIX1;
            this.MeasurementValuePIX2 = waveData.MeasurementValuePIX2;
            this.MeasurementValuePIX3 = waveData.MeasurementValuePIX3;
            this.MeasurementValuePIX4 = waveData.MeasurementValuePIX4;

            // Start and end positions are copied as they are; nothing here checks that the start
            // lies before the end.
            this.AreaStartPos = waveData.AreaStartPos;
            this.AreaEndPos = waveData.AreaEndPos;
            // Masking positions exist only in this header; the other constructor leaves both at 0.
            this.MaskAreaStartPos = waveData.MaskAreaStartPos;
            this.MaskAreaEndPos = waveData.MaskAreaEndPos;
            this.FlagAxisPos1 = waveData.FlagAxisPos1;
            this.FlagAxisPos2 = waveData.FlagAxisPos2;
            this.FlagAxisPos3 = waveData.FlagAxisPos3;
            this.FlagAxisPos4 = waveData.FlagAxisPos4;
            this.FlagAxisPos5 = waveData.FlagAxisPos5;

            // MeasureRange goes into a UInt32 property in both constructors.
            this.MeasureRange = waveData.MeasureRange;

            // The measurement period, the current or voltage value with its flag, and the absolute
            // distance are taken only from this header and stay 0 for WaveDataHeader_124.
            this.MeasurementPeriod = waveData.MeasurementPeriod;

            // Here LightPower and RecivedLightAdjust come from fields of the same names. The other
            // constructor fills LightPower from ExposureTime, so the same property holds different
            // quantities depending on the header, and callers comparing values must know which
            // constructor was used.
            this.LightPower = waveData.LightPower;
            this.RecivedLightAdjust = waveData.RecivedLightAdjust;

            this.CurrentOrVoltageValue = waveData.CurrentOrVoltageValue;
            // The header field is named CurrentOrVoltageState; the property adds Value, and the
            // flag belongs with CurrentOrVoltageValue copied just above.
            this.CurrentOrVoltageValueState = waveData.CurrentOrVoltageState;

            // The task groups below are copied per index: TaskNResult, TaskNResolution,
            // TaskNUpperLimitValue and TaskNLowerLimitValue all come from the header fields
            // numbered N, so the four groups line up task by task.
            this.AbsoluteDistance = waveData.AbsoluteDistance;

            //タスク結果
            this.Task1Result = waveData.Task1;
            this.Task2Result = waveData.Task2;
            this.Task3Result = waveData.Task3;
            this.Task4Result = waveData.Task4;

            //分解能
            this.Task1Resolution = waveData.Resolution1;
            this.Task2Resolution = waveData.Resolution2;
            this.Task3Resolution = waveData.Resolution3;
            this.Task4Resolution = waveData.Resolution4;

            //上限値
            this.Task1UpperLimitValue = waveData.UpperLimitValue1;
            this.Task2UpperLimitValue = waveData.UpperLimitValue2;
            this.Task3UpperLimitValue = waveData.UpperLimitValue3;
            this.Task4UpperLimitValue = waveData.UpperLimitValue4;

            //下限値
            this.Task1LowerLimitValue = waveData.LowerLimitValue1;
            this.Task2LowerLimitValue = waveData.LowerLimitValue2;
            this.Task3LowerLimitValue = waveData.LowerLimitValue3;
            this.Task4LowerLimitValue = waveData.LowerLimitValue4;

            // The cast keeps only the low eight bits of the header's value, e.g. 0x0105 would
            // become 5. MeasureWaveData2 stores the same field as UInt16 without this cast.
            this.ErrorNo = (byte)waveData.ErrorNo;
        }

        /// <summary>
        /// 構造体から計測波形データクラスのコンストラクタ
        /// </summary>
        /// <param name="waveData">計測波形データ構造体</param>
        internal MeasureWaveData(WaveDataHeader_124 waveData)
        {
            // Copies in the same order as the other constructor but skips every field this header
            // lacks, so a zero in those properties does not mean the sensor reported zero.
            this.AreaMode = waveData.AreaMode;
            this.AreaNo = waveData.AreaNo;

            this.RecivedLight1 = waveData.RecivedLight1;
            this.RecivedLight2 = waveData.RecivedLight2;
            this.RecivedLight3 = waveData.RecivedLight3;
            this.RecivedLight4 = waveData.RecivedLight4;

            this.MeasurementValuePIX1 = waveData.MeasurementValuePIX1;
            this.MeasurementValuePIX2 = waveData.MeasurementValuePIX2;
            this.MeasurementValuePIX3 = waveData.MeasurementValuePIX3;
            this.MeasurementValuePIX4 = waveData.MeasurementValuePIX4;

            // The masking positions between the area range and the axis positions are not present
            // in this header and stay 0.
            this.AreaStartPos = waveData.AreaStartPos;
            this.AreaEndPos = waveData.AreaEndPos;
            this.FlagAxisPos1 = waveData.FlagAxisPos1;
            this.FlagAxisPos2 = waveData.FlagAxisPos2;
            this.FlagAxisPos3 = waveData.FlagAxisPos3;
            this.FlagAxisPos4 = waveData.FlagAxisPos4;
            this.FlagAxisPos5 = waveData.FlagAxisPos5;

            this.MeasureRange = waveData.MeasureRange;

            // ExposureTime fills LightPower. If the header field is wider than 16 bits, the cast
            // keeps only the low 16, e.g. 65536 becomes 0.
            this.LightPower = (UInt16)waveData.ExposureTime;
            // The received-light adjustment gets the same narrowing cast to UInt16.
            this.RecivedLightAdjust = (UInt16)waveData.RecivedLightAdjust;
        }

        /// <summary>
        /// バンクNo.
        /// </summary>
        public UInt16 BankNo { get; private set; }

        /// <summary>
        /// 表示波形計測範囲選択
        /// </summary>
        public byte AreaMode { get; private set; }

        /// <summary>
        /// 表示波形計測範囲No.
        /// </summary>
        public UInt16 AreaNo { get; private set; }

        /// <summary>
        /// 受光量1st.
        /// </summary>
        public Int32 RecivedLight1 { get; private set; }

        /// <summary>
        /// 受光量2nd.
        /// </summary>
        public Int32 RecivedLight2 { get; private set; }

        /// <summary>
        /// 受光量3rd.
        /// </summary>
        public Int32 RecivedLight3 { get; private set; }

        /// <summary>
        /// 受光量4th.
        /// </summary>
        public Int32 RecivedLight4 { get; private set; }

        /// <summary>
        /// 測定値ピクセル1
        /// </summary>
        public UInt16 MeasurementValuePIX1 { get; private set; }

        /// <summary>
        /// 測定値ピクセル2
        /// </summary>
        public UInt16 MeasurementValuePIX2 { get; private set; }

        /// <summary>
        /// 測定値ピクセル3
        /// </summary>
        public UInt16 MeasurementValuePIX3 { get; private set; }

        /// <summary>
        /// 測定値ピクセル4
        /// </summary>
        public UInt16 MeasurementValuePIX4 { get; private set; }

        /// <summary>
        /// 計測範囲開始位置
        /// </summary>
        public UInt16 AreaStartPos { get; private set; }

        /// <summary>
        /// 計測範囲終了位置
        /// </summary>
        public UInt16 AreaEndPos { get; private set; }

        /// <summary>
        /// マスキング開始位置
        /// </summary>
        public UInt16 MaskAreaStartPos { get; private set; }

        /// <summary>
        /// マスキング終了位置
        /// </summary>
        public UInt16 MaskAreaEndPos { get; private set; }

        /// <summary>
        /// 識別位置1
        /// </summary>
        public UInt16 FlagAxisPos1 { get; private set; }

        /// <summary>
        /// 識別位置2
        /// </summary>
        public UInt16 FlagAxisPos2 { get; private set; }

        /// <summary>
        /// 識別位置3
        /// </summary>
        public UInt16 FlagAxisPos3 { get; private set; }

        /// <summary>
        /// 識別位置4
        /// </summary>
        public UInt16 FlagAxisPos4 { get; private set; }

        /// <summary>
        /// 識別位置5
        /// </summary>
        public UInt16 FlagAxisPos5 { get; private set; }

        /// <summary>
        /// センサ内で検出可能な距離の中心位置
        /// </summary>
        public UInt32 MeasureRange { get; private set; }

        /// <summary>
        /// 計測周期
        /// </summary>
        public UInt16 MeasurementPeriod { get; private set; }

        /// <summary>
        /// 発光パワー
        /// </summary>
        public UInt16 LightPower { get; private set; }

        /// <summary>
        /// 受光量調整値
        /// </summary>
        public UInt16 RecivedLightAdjust { get; private set; }

        /// <summary>
        /// 電流値／電圧値
        /// </summary>
        public UInt16 CurrentOrVoltageValue { get; private set; }

        /// <summary>
        /// 電流値／電圧値フラグ
        /// </summary>
        public byte CurrentOrVoltageValueState { get; private set; }

        /// <summary>
        /// 絶対値変位量
        /// </summary>
        public Int32 AbsoluteDistance { get; private set; }

        /// <summary>
        /// タスク結果１
        /// </summary>
        public Int32 Task1Result { get; private set; }

        /// <summary>
        /// タスク結果２
        /// </summary>
        public Int32 Task2Result { get; private set; }

        /// <summary>
        /// タスク結果３
        /// </summary>
        public Int32 Task3Result { get; private set; }

        /// <summary>
        /// タスク結果４
        /// </summary>
        public Int32 Task4Result { get; private set; }

        /// <summary>
        /// 分解能１
        /// </summary>
        public Int32 Task1Resolution { get; private set; }

        /// <summary>
        /// 分解能２
        /// </summary>
        public Int32 Task2Resolution { get; private set; }

        /// <summary>
        /// 分解能３
        /// </summary>
        public Int32 Task3Resolution { get; private set; }

        /// <summary>
        /// 分解能４
        /// </summary>
        public Int32 Task4Resolution { get; private set; }

        /// <summary>
        /// 上限値１
        /// </summary>
        public Int32 Task1UpperLimitValue { get; private set; }

        /// <summary>
        /// 上限値２
        /// </summary>
        public Int32 Task2UpperLimitValue { get; private set; }

        /// <summary>
        /// 上限値３
        /// </summary>
        public Int32 Task3UpperLimitValue { get; private set; }

        /// <summary>
        /// 上限値４
        /// </summary>
        public Int32 Task4UpperLimitValue { get; private set; }

        /// <summary>
        /// 下限値１
        /// </summary>
        public Int32 Task1LowerLimitValue { get; private set; }

        /// <summary>
        /// 下限値２
        /// </summary>
        public Int32 Task2LowerLimitValue { get; private set; }

        /// <summary>
        /// 下限値３
        /// </summary>
        public Int32 Task3LowerLimitValue { get; private set; }

        /// <summary>
        /// 下限値４
        /// </summary>
        public Int32 Task4LowerLimitValue { get; private set; }

        /// <summary>
        /// エラーNo
        /// </summary>
        public byte ErrorNo { get; private set; }

        /// <summary>
        /// 波形データ
        /// </summary>
        public Int32[] WaveDatas { get; internal set; }
    }
}
