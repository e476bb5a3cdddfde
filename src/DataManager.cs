/*
 * Declares the callback signatures for disconnect and logging-data notifications, the raw shape of
 * one logging sample, and fixed-layout headers for waveform data. FlowData.GenerateFromStructure
 * copies a FlowDataStruct into the public FlowData class. LoggingDataInnerDelegate carries raw
 * bytes, while LoggingDataDelegate hands out a list of FlowData. WaveDataHeader_124 and
 * WaveDataHeader_148 use sequential layout with filler fields, so their offsets are fixed and
 * their sizes come out at exactly 124 and 148 bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK
{
    /// <summary>
    ///     切断通知用デリゲート
    /// </summary>
    public delegate void DisConnectDelegate();

    /// <summary>
    ///     ロギングデータ構造体
    /// </summary>
    internal struct FlowDataStruct
    {
        /// <summary>
        /// FlowDataStruct gets the default sequential layout: the four status bytes sit at offsets
        /// 0 to 3 and MeasureData at offset 4, eight bytes in all. Reordering the fields changes
        /// that layout.
        /// </summary>
        public byte UnitState;
        public byte InforState;
        public byte Indicator;
        public byte InputButton;
        /// <summary>
        /// Copied unchanged into FlowData.MeasureData by GenerateFromStructure, with no scaling on
        /// the way.
        /// </summary>
        public int MeasureData;
    }

    /// <summary>
    ///     ロギングデータ通知用デリゲート
    /// </summary>
    public delegate void LoggingDataDelegate(List<FlowData> flowDataList);

    /// <summary>
    ///     ロギングデータ内部通知用デリゲート
    /// </summary>
    internal delegate void LoggingDataInnerDelegate(byte[] logData);

    /// <summary>
    ///     PIXデータのトランプデータ取得Structure
    /// </summary>
    /// <remarks>
    ///     attribute：エリアモードの指定でPIXを選択するときの値、PIXトランプ射光指定時に使用。
    /// </remarks>
    public struct PIXData
    {
        /// <summary>
        ///     X1のPIXデータ
        /// </summary>
        public UInt16 X1PIX;
        /// <summary>
        ///     X1の取得PIXに存在するかしないか
        /// </summary>
        public UInt16 Y1Flag;
        /// <summary>
        ///     X2のPIXデータ
        /// </summary>
        public UInt16 X2PIX;
        /// <summary>
        ///     X2の取得PIXに存在するかしないか
        /// </summary>
        public UInt16 Y2Flag;
    }

    /// <summary>
    /// Sequential layout with default packing lays the fields back to back with natural alignment,
    /// and the fixed-size filler buffer is why the struct needs an unsafe context. Traced through,
    /// AreaMode and Dummy1 take offsets 72 and 73. The four 8-byte PIXData blocks fill 74 to 105,
    /// FlagAxisPos1 to 5 end at 116, and MeasureRange takes 116 to 119. Dummy2 brings the total to
    /// 124; without it the size would be 120. Adding, removing or resizing any field shifts every
    /// offset after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct WaveDataHeader_124
    {
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.AreaNo】</summary>
        public UInt16 AreaNo;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.ImageStartPos】</summary>
        public UInt16 ImageStartPos;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.ImageEndPos】</summary>
        public UInt16 ImageEndPos;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.ImageDecimationNum】</summary>
        public UInt16 ImageDecimationNum;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValueM1】</summary>
        public Int32 MeasurementValueM1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValueM2】</summary>
        public Int32 MeasurementValueM2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValueM3】</summary>
        public Int32 MeasurementValueM3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValueM4】</summary>
        public Int32 MeasurementValueM4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLight1】</summary>
        public Int32 RecivedLight1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLight2】</summary>
        public Int32 RecivedLight2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLight3】</summary>
        public Int32 RecivedLight3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLight4】</summary>
        public Int32 RecivedLight4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValuePIX1】</summary>
        public UInt16 MeasurementValuePIX1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValuePIX2】</summary>
        public UInt16 MeasurementValuePIX2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValuePIX3】</summary>
        public UInt16 MeasurementValuePIX3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValuePIX4】</summary>
        public UInt16 MeasurementValuePIX4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.AreaStartPos】</summary>
        public UInt16 AreaStartPos;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.AreaEndPos】</summary>
        public UInt16 AreaEndPos;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.ExposureTime】</summary>
        public Int32 ExposureTime;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementResult】</summary>
        public Int32 MeasurementResult;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.ImageReversalFlag】</summary>
        public Int32 ImageReversalFlag;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLightAdjust】</summary>
        public Int32 RecivedLightAdjust;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FinalResult】</summary>
        public Int32 FinalResult;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.AreaMode】</summary>
        public Byte AreaMode;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.Dummy1】</summary>
        public Byte Dummy1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.PIXData1】</summary>
        public PIXData PIXData1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.PIXData2】</summary>
        public PIXData PIXData2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.PIXData3】</summary>
        public PIXData PIXData3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.PIXData4】</summary>
        public PIXData PIXData4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos1】</summary>
        public UInt16 FlagAxisPos1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos2】</summary>
        public UInt16 FlagAxisPos2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos3】</summary>
        public UInt16 FlagAxisPos3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos4】</summary>
        public UInt16 FlagAxisPos4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos5】</summary>
        public UInt16 FlagAxisPos5;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasureRange】</summary>
        public UInt32 MeasureRange;
        /// <summary>
        ///      【該当ENUM：CommDataHandler.WaveFormDataIndex.Dummy2】
        /// </summary>
        public fixed byte Dummy2[4];
    }

    /// <summary>
    /// The same layout rules apply as for the 124-byte header. Traced: the leading fields end at
    /// 46, and Dummy1 fills 46 to 47 so MeasureRange starts at 48. Dummy2 fills 54 to 55, so
    /// LightPower starts at 56 rather than 54. Dummy3 at 63 puts AbsoluteDistance at 64, and the
    /// 4-byte blocks run to 132. ErrorNo and CenterPosition1 to 4 end at 142. Dummy4 brings the
    /// total to 148; without it the size would round up to 144.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct WaveDataHeader_148
    {
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.BankNo】</summary>
        public UInt16 BankNo;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.AreaMode】</summary>
        public Byte AreaMode;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.AreaNo】</summary>
        public Byte AreaNo;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLight1】</summary>
        public Int32 RecivedLight1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLight2】</summary>
        public Int32 RecivedLight2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLight3】</summary>
        public Int32 RecivedLight3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLight4】</summary>
        public Int32 RecivedLight4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValuePIX1】</summary>
        public UInt16 MeasurementValuePIX1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValuePIX2】</summary>
        public UInt16 MeasurementValuePIX2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValuePIX3】</summary>
        public UInt16 MeasurementValuePIX3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementValuePIX4】</summary>
        public UInt16 MeasurementValuePIX4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.AreaStartPos】</summary>
        public UInt16 AreaStartPos;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.AreaEndPos】</summary>
        public UInt16 AreaEndPos;

        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MaskAreaStartPos】</summary>
        public UInt16 MaskAreaStartPos;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MaskAreaEndPos】</summary>
        public UInt16 MaskAreaEndPos;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos1】</summary>
        public UInt16 FlagAxisPos1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos2】</summary>
        public UInt16 FlagAxisPos2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos3】</summary>
        public UInt16 FlagAxisPos3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos4】</summary>
        public UInt16 FlagAxisPos4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.FlagAxisPos5】</summary>
        public UInt16 FlagAxisPos5;
        /// <summary>
        ///     【該当ENUM：CommDataHandler.WaveFormDataIndex.Dummy1】
        /// </summary>
        public fixed byte Dummy1[2];
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasureRange】</summary>
        public UInt32 MeasureRange;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.MeasurementPeriod】</summary>
        public UInt16 MeasurementPeriod;
        /// <summary>
        ///     【該当ENUM：CommDataHandler.WaveFormDataIndex.Dummy2】
        /// </summary>
        public fixed byte Dummy2[2];
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.LightPower】</summary>
        public UInt16 LightPower;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.RecivedLightAdjust】</summary>
        public UInt16 RecivedLightAdjust;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.CurrentOrVoltageValue】</summary>
        public UInt16 CurrentOrVoltageValue;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.CurrentOrVoltageState】</summary>
        public Byte CurrentOrVoltageState;
        /// <summary>
        ///     【該当ENUM：CommDataHandler.WaveFormDataIndex.Dummy3】
        /// </summary>
        public fixed byte Dummy3[1];
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.AbsoluteDistance】</summary>
        public Int32 AbsoluteDistance;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.Task1】</summary>
        public Int32 Task1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.Task2】</summary>
        public Int32 Task2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.Task3】</summary>
        public Int32 Task3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.Task4】</summary>
        public Int32 Task4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.Resolution1】</summary>
        public Int32 Resolution1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.Resolution2】</summary>
        public Int32 Resolution2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.Resolution3】</summary>
        public Int32 Resolution3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.Resolution4】</summary>
        public Int32 Resolution4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.UpperLimitValue1】</summary>
        public Int32 UpperLimitValue1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.UpperLimitValue2】</summary>
        public Int32 UpperLimitValue2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.UpperLimitValue3】</summary>
        public Int32 UpperLimitValue3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.UpperLimitValue4】</summary>
        public Int32 UpperLimitValue4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.LowerLimitValue1】</summary>
        public Int32 LowerLimitValue1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.LowerLimitValue2】</summary>
        public Int32 LowerLimitValue2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.LowerLimitValue3】</summary>
        public Int32 LowerLimitValue3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.LowerLimitValue4】</summary>
        public Int32 LowerLimitValue4;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.ErrorNo】</summary>
        public UInt16 ErrorNo;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.CenterPosition1】</summary>
        public UInt16 CenterPosition1;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.CenterPosition2】</summary>
        public UInt16 CenterPosition2;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.CenterPosition3】</summary>
        public UInt16 CenterPosition3;
        /// <summary>【該当ENUM：CommDataHandler.WaveFormDataIndex.CenterPosition4】</summary>
        public UInt16 CenterPosition4;
        /// <summary>
        ///     【該当ENUM：CommDataHandler.WaveFormDataIndex.Dummy4】
        /// </summary>
        public fixed byte Dummy4[6];
    }
}
