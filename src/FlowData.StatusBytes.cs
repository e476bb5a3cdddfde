/*
 * Public view of one logging sample, holding four status bytes and MeasureData, with setters
 * closed to code outside the assembly. Outside code cannot construct it either;
 * GenerateFromStructure builds instances by copying an internal FlowDataStruct field by field.
 */
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK
{
    /// <summary>
    /// ロギングデータ
    /// </summary>
    public partial class FlowData
    {
        /// <summary>
        /// Internal, so callers outside the assembly receive FlowData objects but cannot create
        /// them.
        /// </summary>
        internal FlowData() { }

        /// <summary>
        /// 出力ユニット状態（OUT1略）
        /// </summary>
        public byte UnitState { get; internal set; }
        /// <summary>
        /// 通知情報
        /// </summary>
        public byte InforState { get; internal set; }
        /// <summary>
        /// インジケータの表示
        /// </summary>
        public byte Indicator { get; internal set; }
        /// <summary>
        /// 入力１（M3）【STATUS】
        /// </summary>
        public byte InputButton { get; internal set; }

        /// <summary>
        /// 構造体からFlowDataを生成する
        /// </summary>
        /// <param name="strct"></param>
        /// <returns></returns>
        internal static FlowData GenerateFromStructure(FlowDataStruct strct)
        {
            // Copies all five struct fields into a new object. The struct arrives by value, so
            // later changes to the caller's copy do not affect it.
            return new FlowData() 
            {
                UnitState = strct.UnitState,
                InforState = strct.InforState,
                Indicator = strct.Indicator,
                InputButton = strct.InputButton,
                MeasureData = strct.MeasureData
            };
        }
    }
}
