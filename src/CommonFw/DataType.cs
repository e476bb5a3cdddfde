/*
 * Defines five int-backed codes, all within 0x8000 to 0x8008.
 */
namespace Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw
{
    internal enum DataType : int
    {
        WORD0 = 0x8000,
        WORD1 = 0x8001,
        WORD2 = 0x8002,
        WORD3 = 0x8003,
        WORD8 = 0x8008,
    }
}
