/*
 * Carries the same waveform header values as MeasureWaveData, filled by two constructors from
 * WaveDataHeader_148 or WaveDataHeader_124, and adds four centre positions. ErrorNo here is a
 * UInt16 copied without narrowing. CenterPosition1 to CenterPosition4 are set only from the 148
 * header. With the 124 header only the area, received-light, pixel, range and axis fields and the
 * two light settings are filled, and the rest stay 0. Properties are read-only outside the class
 * except WaveDatas, which code in this assembly may set after construction.
 */
using System;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK
{
    //計測波形データ
    public class MeasureWaveData2
    {
        //構造体から計測波形データクラスのコンストラクタ(ZW-5000用)
        internal MeasureWaveData2(WaveDataHeader_148 waveData)
        {
            // Bank number, masking, period, current or voltage output, distance, task values,
            // error number and centre positions are set only by this constructor.
            this.BankNo = waveData.BankNo;

            this.AreaMode = waveData.AreaMode;
            this.AreaNo = waveData.AreaNo;

            // Received-light and pixel values keep their 1st to 4th order from the header.
            this.RecivedLight1 = waveData.RecivedLight1;
            this.RecivedLight2 = waveData.RecivedLight2;
            this.RecivedLight3 = waveData.RecivedLight3;
            this.RecivedLight4 = waveData.RecivedLight4;

            this.MeasurementValuePIX1 = waveData.MeasurementValuePIX1;
            this.MeasurementValuePIX2 = waveData.MeasurementValuePIX2;
            this.MeasurementValuePIX3 = waveData.MeasurementValuePIX3;
            this.MeasurementValuePIX4 = waveData.MeasurementValuePIX4;

            this.AreaStartPos = waveData.AreaStartPos;
            this.AreaEndPos = waveData.AreaEndPos;
            // Masking positions come only from this header; the 124 constructor leaves them at 0.
            this.MaskAreaStartPos = waveData.MaskAreaStartPos;
            this.MaskAreaEndPos = waveData.MaskAreaEndPos;
            this.FlagAxisPos1 = waveData.FlagAxisPos1;
            this.FlagAxisPos2 = waveData.FlagAxisPos2;
            this.FlagAxisPos3 = waveData.FlagAxisPos3;
            this.FlagAxisPos4 = waveData.FlagAxisPos4;
            this.FlagAxisPos5 = waveData.FlagAxisPos5;

            this.MeasureRange = waveData.MeasureRange;

            this.MeasurementPeriod = waveData.MeasurementPeriod;

            // LightPower and RecivedLightAdjust come from fields of the same names here, while the
            // 124 constructor fills LightPower from ExposureTime, so the property's meaning
            // depends on the header used.
            this.LightPower = waveData.LightPower;
            this.RecivedLightAdjust = waveData.RecivedLightAdjust;

            this.CurrentOrVoltageValue = waveData.CurrentOrVoltageValue;
            this.CurrentOrVoltageValueState = waveData.CurrentOrVoltageState;

            // The task groups that follow are copied per index, so every TaskN property comes from
            // the header fields numbered N.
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

            //エラーNo
            this.ErrorNo = waveData.ErrorNo;

            //中心位置
            this.CenterPosition1 = waveData.CenterPosition1;
            // Centre positions are copied per index like the task groups; they exist only in this
            // class and only for this header.
            this.CenterPosition2 = waveData.CenterPosition2;
            this.CenterPosition3 = waveData.CenterPosition3;
            this.CenterPosition4 = waveData.CenterPosition4;
        }

        //構造体から計測波形データクラスのコンストラクタ
        internal MeasureWaveData2(WaveDataHeader_124 waveData)
        {
            // Fields missing from this header are skipped, so zeros in those properties mean "not
            // supplied" rather than a measured zero.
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

            this.AreaStartPos = waveData.AreaStartPos;
            this.AreaEndPos = waveData.AreaEndPos;
            this.FlagAxisPos1 = waveData.FlagAxisPos1;
            this.FlagAxisPos2 = waveData.FlagAxisPos2;
            this.FlagAxisPos3 = waveData.FlagAxisPos3;
            this.FlagAxisPos4 = waveData.FlagAxisPos4;
            this.FlagAxisPos5 = waveData.FlagAxisPos5;

            this.MeasureRange = waveData.MeasureRange;

            // The cast keeps only the low 16 bits of ExposureTime if that field is wider, e.g.
            // 65536 becomes 0.
            this.LightPower = (UInt16)waveData.ExposureTime;
            // The received-light adjustment gets the same narrowing cast to UInt16.
            this.RecivedLightAdjust = (UInt16)waveData.RecivedLightAdjust;
        }

        /// <summary>
        /// 0 when built from WaveDataHeader_124.
        /// </summary>
        public UInt16 BankNo { get; private set; }          //バンクNo.
        public byte AreaMode { get; private set; }          //表示波形計測範囲選択
        public UInt16 AreaNo { get; private set; }          //表示波形計測範囲No.
        public Int32 RecivedLight1 { get; private set; }    //受光量1st.
        public Int32 RecivedLight2 { get; private set; }    //受光量2nd.
        public Int32 RecivedLight3 { get; private set; }    //受光量3rd.
        public Int32 RecivedLight4 { get; private set; }    //受光量4th.
        public UInt16 MeasurementValuePIX1 { get; private set; }    //測定値ピクセル1
        public UInt16 MeasurementValuePIX2 { get; private set; }    //測定値ピクセル2
        public UInt16 MeasurementValuePIX3 { get; private set; }    //測定値ピクセル3
        public UInt16 MeasurementValuePIX4 { get; private set; }    //測定値ピクセル4
        public UInt16 AreaStartPos { get; private set; }    //計測範囲開始位置
        public UInt16 AreaEndPos { get; private set; }      //計測範囲終了位置
        public UInt16 MaskAreaStartPos { get; private set; }    //マスキング開始位置
        public UInt16 MaskAreaEndPos { get; private set; }  //マスキング終了位置
        public UInt16 FlagAxisPos1 { get; private set; }    //識別位置1
        public UInt16 FlagAxisPos2 { get; private set; }    //識別位置2
        public UInt16 FlagAxisPos3 { get; private set; }    //識別位置3
        public UInt16 FlagAxisPos4 { get; private set; }    //識別位置4
        public UInt16 FlagAxisPos5 { get; private set; }    //識別位置5
        /// <summary>
        /// UInt32, the only unsigned 32-bit property here.
        /// </summary>
        public UInt32 MeasureRange { get; private set; }    //センサ内で検出可能な距離の中心位置
        public UInt16 MeasurementPeriod { get; private set; }   //計測周期
        /// <summary>
        /// Holds LightPower from the 148 header but ExposureTime from the 124 header.
        /// </summary>
        public UInt16 LightPower { get; private set; }      //発光パワー
        public UInt16 RecivedLightAdjust { get; private set; }    //受光量調整値
        public UInt16 CurrentOrVoltageValue { get; private set; }   //電流値／電圧値
        /// <summary>
        /// Paired with CurrentOrVoltageValue above; both are 0 for the 124 header.
        /// </summary>
        public byte CurrentOrVoltageValueState { get; private set; }    //電流値／電圧値フラグ
        public Int32 AbsoluteDistance { get; private set; }     //絶対値変位量
        public Int32 Task1Result { get; private set; }          //タスク結果１
        public Int32 Task2Result { get; private set; }          //タスク結果２
        public Int32 Task3Result { get; private set; }          //タスク結果３
        public Int32 Task4Result { get; private set; }          //タスク結果４
        public Int32 Task1Resolution { get; private set; }          //分解能１
        public Int32 Task2Resolution { get; private set; }          //分解能２
        public Int32 Task3Resolution { get; private set; }          //分解能３
        public Int32 Task4Resolution { get; private set; }          //分解能４
        public Int32 Task1UpperLimitValue { get; private set; }     //上限値１
        public Int32 Task2UpperLimitValue { get; private set; }     //上限値２
        public Int32 Task3UpperLimitValue { get; private set; }     //上限値３
        public Int32 Task4UpperLimitValue { get; private set; }     //上限値４
        public Int32 Task1LowerLimitValue { get; private set; }     //下限値１
        public Int32 Task2LowerLimitValue { get; private set; }     //下限値２
        public Int32 Task3LowerLimitValue { get; private set; }     //下限値３
        public Int32 Task4LowerLimitValue { get; private set; }     //下限値４
        /// <summary>
        /// UInt16 with no cast, so values above 255 survive here, unlike in MeasureWaveData where
        /// they are cut to a byte.
        /// </summary>
        public UInt16 ErrorNo { get; private set; }     //エラーNo
        /// <summary>
        /// The four centre positions stay 0 unless the object was built from WaveDataHeader_148.
        /// </summary>
        public UInt16 CenterPosition1 { get; private set; }     //中心位置１
        public UInt16 CenterPosition2 { get; private set; }     //中心位置２
        public UInt16 CenterPosition3 { get; private set; }     //中心位置３
        public UInt16 CenterPosition4 { get; private set; }     //中心位置４
        /// <summary>
        /// Not set by either constructor; null until code in this assembly assigns the sample
        /// array.
        /// </summary>
        public Int32[] WaveDatas { get; internal set; }         //波形データ
    }
}
