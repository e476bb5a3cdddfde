/*
 * Converts a SysNo key from the CompoWay side into the EtherCAT index, sub-index and byte size for
 * the same item, using a lookup table filled once in the constructor. ConvCmdCompoWayToEcat reads
 * the table entry, splits it on spaces and parses the parts. It reports an unknown key through
 * default out values rather than an exception. The class also carries fixed command codes as
 * read-only instance fields, which the table does not use.
 */
using System;
using System.Collections.Generic;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper
{
    internal class CommId
    {
        /// <summary>
        /// Keyed by SysNo. Each value holds three space-separated fields: a hexadecimal index, a
        /// decimal sub-index and a decimal byte size. Dictionary.Add throws on a duplicate key, so
        /// each new entry needs a key not yet in the table.
        /// </summary>
        private Dictionary<int, string> cmdConvDic;
        /// <summary>
        /// These codes are readonly fields rather than constants, so they are read through a CommId
        /// instance.
        /// </summary>
        internal readonly int CmdReadVariable      = 0x0101;
        internal readonly int CmdReadParameter     = 0x0201;
        internal readonly int CmdWriteParameter    = 0x0202;
        internal readonly int CmdReadInfomation    = 0x0501;
        internal readonly int CmdReadProperty      = 0x0503;
        internal readonly int CmdReadStatus        = 0x0601;
        internal readonly int CmdTestEchoBack      = 0x0801;
        internal readonly int CmdReadGeneral       = 0x2001;
        internal readonly int CmdWriteGeneral      = 0x2002;
        internal readonly int CmdExecRequest       = 0x3005;


        /// <summary>
        /// Commandを初期化します.
        /// </summary>
        internal CommId()
        {
            // SysNoのCompoWayコマンドからEtherCATコマンドへの変換辞書を登録
            cmdConvDic = new Dictionary<int, string>();
            // Extra spaces inside some values, such as "3204 5  1", only line the columns up. The
            // parser drops the empty pieces they produce, so the spacing may change but the field
            // order may not.
            cmdConvDic.Add(0x8000, "3204 51 1");
            cmdConvDic.Add(0xA002, "3204 79 1");
            cmdConvDic.Add(0xA006, "3204 80 1");
            cmdConvDic.Add(0xA008, "3204 5  1");
            cmdConvDic.Add(0xA023, "3203 1  2");
            cmdConvDic.Add(0xA024, "3203 2  1");
            cmdConvDic.Add(0xA025, "3203 3  8");
            cmdConvDic.Add(0xA026, "3203 4  1");
            cmdConvDic.Add(0xA027, "3200 4  4");
            cmdConvDic.Add(0xA028, "3203 6  4");
            cmdConvDic.Add(0xA029, "3203 7  4");
            cmdConvDic.Add(0xA02B, "3201 1  8");
            cmdConvDic.Add(0xA02C, "3200 13 8");
            cmdConvDic.Add(0xA02D, "3201 2  16");
            cmdConvDic.Add(0xA030, "3204 2  1");
            cmdConvDic.Add(0xA031, "3204 3  1");
            cmdConvDic.Add(0xA032, "3204 4  1");
            cmdConvDic.Add(0xA033, "3204 33 1");
            cmdConvDic.Add(0xA034, "3204 35 1");
            cmdConvDic.Add(0xA035, "3204 6  1");
            cmdConvDic.Add(0xA038, "3204 8  4");
            cmdConvDic.Add(0xA039, "3204 9  4");
            cmdConvDic.Add(0xA03A, "3204 10 4");
            cmdConvDic.Add(0xA040, "3204 78 1");
            cmdConvDic.Add(0xA052, "3204 82 1");
            cmdConvDic.Add(0xA055, "3204 50 1");
            cmdConvDic.Add(0xA060, "3204 55 2");
            cmdConvDic.Add(0xA061, "3204 54 2");
            cmdConvDic.Add(0xA062, "3204 56 1");
            cmdConvDic.Add(0xA070, "3204 48 1");
            cmdConvDic.Add(0xA081, "3204 16 1");
            cmdConvDic.Add(0xA082, "3204 21 1");
            cmdConvDic.Add(0xA083, "3204 26 1");
            cmdConvDic.Add(0xA084, "3204 31 1");
            cmdConvDic.Add(0xA091, "3204 15 2");
            cmdConvDic.Add(0xA092, "3204 20 2");
            cmdConvDic.Add(0xA093, "3204 25 2");
            cmdConvDic.Add(0xA094, "3204 30 2");
            cmdConvDic.Add(0xA0A1, "3204 14 2");
            cmdConvDic.Add(0xA0A2, "3204 19 2");
            cmdConvDic.Add(0xA0A3, "3204 24 2");
            cmdConvDic.Add(0xA0A4, "3204 29 2");
            cmdConvDic.Add(0xA0B1, "3204 13 4");
            cmdConvDic.Add(0xA0B2, "3204 18 4");
            cmdConvDic.Add(0xA0B3, "3204 23 4");
            cmdConvDic.Add(0xA0B4, "3204 28 4");
            cmdConvDic.Add(0xA0C0, "3204 36 1");
            cmdConvDic.Add(0xA0C1, "3204 39 1");
            cmdConvDic.Add(0xA0C2, "3204 40 1");
            cmdConvDic.Add(0xA0C3, "3204 41 1");
            cmdConvDic.Add(0xA0C4, "3204 42 1");
            cmdConvDic.Add(0xA0C5, "3204 43 1");
            cmdConvDic.Add(0xA0C6, "3204 44 1");
            cmdConvDic.Add(0xA0C7, "3204 45 1");
            cmdConvDic.Add(0xA0C8, "3204 46 1");
            cmdConvDic.Add(0xA0C9, "3204 76 1");
            cmdConvDic.Add(0xA0CA, "3204 77 1");
            cmdConvDic.Add(0xA0CB, "3203 8  1");
            cmdConvDic.Add(0xA0CC, "3204 37 1");
        }

        /// <summary>
        /// Looks up sysNo, splits the stored text, then parses index as hexadecimal and subIndex
        /// and size as decimal. For key 0xA008 the value "3204 5  1" yields index 0x3204, subIndex
        /// 5 and size 1.
        /// </summary>
        internal void ConvCmdCompoWayToEcat(int sysNo, out UInt16 index, out UInt16 subIndex, out int size)
        {
            // These are the outputs the caller gets when sysNo is not in the table: index 0xFFFF,
            // subIndex 0 and size 0.
            index = 0xffff;
            subIndex = 0;
            size = 0;

            // The lookup is the first step, so a missing key leaves all three defaults untouched.
            // Only that case is caught; a value that failed to parse would let its exception
            // escape.
            try
            {
                // 変換辞書からEtherCATコマンドに必要な情報をもってくる
                string cmd = cmdConvDic[sysNo];

                // 情報の分割
                char[] separator = { ' ' };
                // RemoveEmptyEntries is what makes the double spaces harmless. A plain Split of
                // "3204 5  1" gives four pieces with an empty third one, and the size would then
                // be parsed from that empty piece instead of "1".
                string[] strArr = cmd.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                // 16進数文字列→数値
                index = Convert.ToUInt16(strArr[0], 16);

                // 10進数文字列→数値
                subIndex = Convert.ToUInt16(strArr[1], 10);
                size = Convert.ToInt32(strArr[2], 10);
            }
            catch (KeyNotFoundException)
            {
                // 指定したキーは、コレクション内に存在しない
            }
        }
    }
}
