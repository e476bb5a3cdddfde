using System;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK
{
    /// <summary>
    /// 観測データ
    /// </summary>
    public partial class FlowData
    {
        /// <summary>
        /// 構造体から観測データクラスコンストラクタ
        /// </summary>
        /// <param name="flowData">観測データ構造体</param>
        internal FlowData(FlowDataStruct flowData)
        {
            // Each flag below is one bit of a status byte: shift right by the bit number, mask
            // with 0x01, and Convert.ToBoolean turns 1 into true. For example, InforState 0x88
            // sets BufferErr (bit 7) and Stability (bit 3). OutNo is the only two-bit field. Bits
            // 5 and 4 are masked with 0x30 and shifted down by 4, so it is always 0 to 3: 0x20
            // gives 2 and 0x30 gives 3. The same work variable is reused for each byte in turn, so
            // each group of reads must stay after the assignment of its own byte. MeasureData is
            // copied as a signed 32-bit value with no scaling.
            byte work;
            this.UnitState = flowData.UnitState;
            this.InforState = flowData.InforState;
            this.Indicator = flowData.Indicator;
            this.InputButton = flowData.InputButton;

            //ユニット状態
            work = flowData.UnitState;
            //計測エラー
            this.MeasureErr = Convert.ToBoolean((work >> 7) & 0x01);

            //インフォメーション状態
            work = flowData.InforState;
            //バッファエラー
            this.BufferErr = Convert.ToBoolean((work >> 7) & 0x01);
            //出力番号
            this.OutNo = Convert.ToUInt32((work & 0x30) >> 4);
            //フロー安定フラグ
            this.Stability = Convert.ToBoolean((work >> 3) & 0x01);
            //タスクステータス
            this.TaskStat = Convert.ToBoolean((work >> 2) & 0x01);
            //同期中フラグ
            this.SyncFlg = Convert.ToBoolean((work >> 1) & 0x01);
            //同期状態
            this.Sync = Convert.ToBoolean(work & 0x01);

            //インジケータ状態
            work = flowData.Indicator;
            //タイミング
            this.Timing = Convert.ToBoolean((work >> 7) & 0x01);
            //リセット
            this.Reset = Convert.ToBoolean((work >> 6) & 0x01);
            //LED Off
            this.LEDOff = Convert.ToBoolean((work >> 5) & 0x01);
            //ゼロ点調整信号
            this.Zero = Convert.ToBoolean((work >> 4) & 0x01);
            //ロギング中
            this.Logging = Convert.ToBoolean((work >> 3) & 0x01);
            //フローイチ信号中
            this.FlowStop = Convert.ToBoolean((work >> 2) & 0x01);

            //入出力状態1
            work = flowData.InputButton;
            //LogErr
            this.LogErr = Convert.ToBoolean((work >> 7) & 0x01);
            //Log
            this.LogStat = Convert.ToBoolean((work >> 6) & 0x01);
            //Busy
            this.Busy = Convert.ToBoolean((work >> 4) & 0x01);
            //Enable
            this.Enable = Convert.ToBoolean((work >> 3) & 0x01);
            //Low
            this.Low = Convert.ToBoolean((work >> 2) & 0x01);
            //Pass
            this.Pass = Convert.ToBoolean((work >> 1) & 0x01);
            //High
            this.High = Convert.ToBoolean(work & 0x01);

            //計測結果
            this.MeasureData = flowData.MeasureData;
        }

        /// <summary>
        /// 出力番号
        /// </summary>
        public uint OutNo { get; private set; }
        /// <summary>
        /// Timing入力
        /// </summary>
        public bool Timing { get; private set; }
        /// <summary>
        /// Reset入力
        /// </summary>
        public bool Reset { get; private set; }
        /// <summary>
        /// LED Off入力
        /// </summary>
        public bool LEDOff { get; private set; }
        /// <summary>
        /// Zero入力
        /// </summary>
        public bool Zero { get; private set; }
        /// <summary>
        /// Logging入力
        /// </summary>
        public bool Logging { get; private set; }
        /// <summary>
        /// Sync状態
        /// </summary>
        public bool Sync { get; private set; }
        /// <summary>
        /// Busy出力
        /// </summary>
        public bool Busy { get; private set; }
        /// <summary>
        /// Enable出力
        /// </summary>
        public bool Enable { get; private set; }
        /// <summary>
        /// Low出力
        /// </summary>
        public bool Low { get; private set; }
        /// <summary>
        /// Pass出力
        /// </summary>
        public bool Pass { get; private set; }
        /// <summary>
        /// High出力
        /// </summary>
        public bool High { get; private set; }
        /// <summary>
        /// タスク状態
        /// </summary>
        public bool TaskStat { get; private set; }
        /// <summary>
        /// ロギング中
        /// </summary>
        public bool LogStat { get; private set; }
        /// <summary>
        /// ロギングエラー
        /// </summary>
        public bool LogErr { get; private set; }
        /// <summary>
        /// 計測エラー
        /// </summary>
        public bool MeasureErr { get; private set; }
        /// <summary>
        /// 同期フラグ
        /// </summary>
        public bool SyncFlg { get; private set; }
        /// <summary>
        /// フロー安定フラグ
        /// </summary>
        public bool Stability { get; private set; }
        /// <summary>
        /// バッファエラー
        /// </summary>
        public bool BufferErr { get; private set; }
        /// <summary>
        /// フローイチ信号中
        /// </summary>
        public bool FlowStop { get; private set; }
        /// <summary>
        /// 計測結果
        /// </summary>
        public Int32 MeasureData { get; private set; }
    }
}
