/*
 * Writes a timestamped diagnostic text log for the communication layer, but only when a DSComm.ini
 * next to the executing assembly has a line exactly equal to OUTPUT_LOG. BeginOutputLog checks
 * that switch through IsDebugMode, opens a new UTF-16 file and writes a start banner. The Output
 * methods append lines while the writer is open and do nothing once it is null. EndOutputLog or
 * Dispose closes the file. The open, write and close paths all take lockLog, and nested calls such
 * as OutputCommandLog into OutputStringLog rely on C# locks being reentrant on one thread.
 */
using System;
using System.IO;
using System.Reflection;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper
{
    internal class Log : IDisposable
    {
        // ログファイル名
        private const string logFileName = "DSComm";
        // StreamWriterクラスのインスタンス
        private StreamWriter streamW;
        // ログ出力ロックオブジェクト
        private readonly object lockLog = new object();

        #region Dispose
        /// <summary>
        /// Set once the first disposal finishes, so later calls, including the finalizer, skip the
        /// close.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Only an explicit Dispose (disposing true) closes the writer under the lock. The
        /// finalizer path leaves managed objects alone, because the writer may already have been
        /// finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // 出力ストリームをクローズする
                    lock (lockLog)
                    {
                        if (streamW != null)
                        {
                            streamW.Close();
                            streamW = null;
                        }
                    }
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~Log()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// ログファイルの出力を開始します.
        /// </summary>
        /// <param name="suffix">
        ///     ファイル名用のサフィックス
        /// </param>
        /// <remarks>
        ///     接続ボタン押下時に呼ぶ
        ///     接続種別別のサフィックスを指定すること。
        ///     "_NON"、"_EIP"、"_ECAT"、"_MS"、"_SPI" など
        /// </remarks>
        internal void BeginOutputLog(string suffix)
        {
            // 出力ストリームをクローズする
            lock (lockLog)
            {
                // With no matching line in the ini file nothing happens, and a stream opened
                // earlier stays open. Otherwise any open writer is closed first, so a second call
                // starts a fresh file instead of keeping the old one open.
                if (this.IsDebugMode("OUTPUT_LOG"))
                {
                    // INIファイルが存在する場合には、文章制御と日時表示をする機能を使用する
                    if (this.streamW != null)
                    {
                        this.streamW.Close();
                    }

                    //ファイルの存在チェック
                    string strLogFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\OMRON_Corporation\\DisplacementSensorSDK\\";
                    // CreateDirectory also creates missing parent folders, so the first run on a
                    // machine succeeds.
                    if (!Directory.Exists(strLogFile))
                    {
                        Directory.CreateDirectory(strLogFile);
                    }
                    // ファイル名に接続データとして利用する日付を付与して保存
                    DateTime now = DateTime.Now;
                    // The name joins a fixed prefix, the local start time as yyyyMMdd-HHmmss, an
                    // underscore and the suffix. Two starts in the same second with the same
                    // suffix get the same name, and append false then overwrites the earlier file.
                    strLogFile = strLogFile + "DSComm_" + now.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture) + "_" + suffix + ".log";

                    // 指定したパスにファイルストリームを生成
                    this.streamW = new StreamWriter(strLogFile, false, System.Text.Encoding.GetEncoding("utf-16"));

                    // ストリームの生成に成功したかどうか
                    if (this.streamW != null)
                    {
                        // ストリームが開始したことの出力
                        this.streamW.WriteLine("***** Start DSComm logging *****\n");
                        // Flushed at once so the banner, followed by an empty line from the
                        // embedded newline, is on disk before any other write.
                        this.streamW.Flush();
                    }
                }
            }

        }

        /// <summary>
        /// ログファイルの出力を終了します.
        /// </summary>
        /// <remarks>
        ///     切断ボタン押下時に呼ぶ
        /// </remarks>
        internal void EndOutputLog()
        {
            // 出力ストリームをクローズする
            lock (lockLog)
            {
                // Errors from writing the end banner or closing are swallowed, so disconnect
                // handling carries on. The writer is set to null only when the close succeeded.
                try
                {
                    if (this.streamW != null)
                    {
                        // ストリームが終了したことの出力
                        this.streamW.WriteLine("\n***** End DSComm logging *****");

                        this.streamW.Close();
                        this.streamW = null;
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }


        /// <summary>
        /// ログファイルへ文字列を書き込みます.
        /// </summary>
        internal void OutputStringLog(string str)
        {
            // Each line begins with the time in invariant "T" format (HH:mm:ss), a dot and the
            // millisecond count without zero padding. At 13:04:05 and 7 ms, "abc" is written as
            // "13:04:05.7 - abc". Every line is flushed, and write errors are swallowed.
            lock (lockLog)
            {
                try
                {
                    // デバッグ情報を出力
                    if (this.streamW != null)
                    {
                        // 時間取得
                        DateTime now = DateTime.Now;
                        this.streamW.WriteLine(now.ToString("T", System.Globalization.CultureInfo.InvariantCulture) + "." + now.Millisecond + " - " + str);
                        this.streamW.Flush();
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }


        /// <summary>
        /// ログファイルへメモリ内容を書き込みます
        /// </summary>
        internal void OutputMemoryLog(string str)
        {
            // Uses the same line format as OutputStringLog and adds GC.GetTotalMemory without
            // forcing a collection. This method has no catch, so write errors reach the caller.
            lock (lockLog)
            {
                // 情報を出力
                if (this.streamW != null)
                {
                    // .NETが仮想的に使用しているメモリ容量を取得
                    string total = (System.GC.GetTotalMemory(false)).ToString();

                    // 時間取得
                    DateTime now = DateTime.Now;
                    this.streamW.WriteLine(now.ToString("T", System.Globalization.CultureInfo.InvariantCulture) + "." + now.Millisecond + " - " + str + " : Memory = " + total);
                    this.streamW.Flush();
                }
            }
        }


        /// <summary>
        /// ログファイルへCOMPOWAYコマンド内容を書き込みます
        /// </summary>
        internal void OutputCommandLog(int ret, int commandId, byte[] Data)
        {
            lock (lockLog)
            {
                // 情報を出力
                if (this.streamW != null)
                {
                    // 情報取得
                    string strLog = string.Empty;
                    // The return value is written in unpadded hex and the command id padded to
                    // four hex digits. For example, ret 5 and command 0x101 give "ret=0x5
                    // command=0x0101 ".
                    strLog += string.Format(System.Globalization.CultureInfo.InvariantCulture, "ret=0x{0:x} ", ret);
                    strLog += string.Format(System.Globalization.CultureInfo.InvariantCulture, "command=0x{0:x4} ", commandId);

                    // 100バイトに満たない場合には全部
                    if (Data.Length > 100)
                    {
                        // Caps the dump at 100 bytes. Resize allocates a new array and rebinds
                        // only the local parameter, so the caller's array keeps its length. A
                        // 150-byte buffer logs its first 100 bytes.
                        Array.Resize(ref Data, 100);
                    }

                    // 送信データを登録
                    for (int i = 0; i < Data.Length; i++)
                    {
                        strLog += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2} ", Data[i]);
                    }

                    // Called while already holding lockLog. A C# lock is reentrant on the same
                    // thread, so this does not deadlock, and the timestamp is added in
                    // OutputStringLog.
                    this.OutputStringLog(strLog);
                }
            }
        }


        /// <summary>
        /// ログファイルへEtherCATコマンド内容を書き込みます
        /// </summary>
        internal void OutputEcatLog(string str, UInt16 index, UInt16 subIndex, byte[] Data)
        {
            lock (lockLog)
            {
                // 情報を出力
                if (streamW != null)
                {
                    // 情報取得
                    str += " ";
                    // The format pads index to four hex digits, so 0x3204 logs as "index=0x3204".
                    // subIndex follows in decimal, then up to 100 data bytes as two-digit hex.
                    str += string.Format(System.Globalization.CultureInfo.InvariantCulture, "index=0x{0,0:x4} ", index);
                    str += string.Format(System.Globalization.CultureInfo.InvariantCulture, "subIndex={0} ", subIndex);

                    // 100バイトに満たない場合には全部
                    if (Data.Length > 100)
                    {
                        Array.Resize(ref Data, 100);
                    }

                    // 送信データを登録
                    for (int i = 0; i < Data.Length; i++)
                    {
                        str += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:x2} ", Data[i]);
                    }

                    this.OutputStringLog(str);
                }
            }
        }


        /// <summary>
        /// 改行を書き込む
        /// </summary>
        internal void OutputNewLine()
        {
            lock (lockLog)
            {
                try
                {
                    // Writes an empty separator line and swallows write errors.
                    if (this.streamW != null)
                    {
                        // 確認のデリミタ
                        this.streamW.WriteLine("");
                        this.streamW.Flush();
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }


        /// <summary>
        /// デバッグモードかどうかをチェックします。
        /// </summary>
        internal bool IsDebugMode(string KeyWord)
        {
            // Re-reads the ini file on every call, so adding or removing the keyword takes effect
            // at the next BeginOutputLog. The path is the folder of the executing assembly plus
            // DSComm.ini.
            lock (lockLog)
            {
                bool f = false;//ファイルが見つかったらTrue
                // セットアップフォルダのパスを取得
                string strIniFile = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                strIniFile += "\\DSComm.ini";

                //Iniファイルに指定した文字列が記載されているかチェック。記載されていた場合は「f」が「True」
                if (File.Exists(strIniFile))
                {
                    using (StreamReader tr = File.OpenText(strIniFile))
                    {
                        string msg;
                        while ((msg = tr.ReadLine()) != null)
                        {
                            // The whole line must equal the keyword, with case and surrounding
                            // spaces counted, so "OUTPUT_LOG " or "output_log" do not match. The
                            // first match ends the scan.
                            if (msg.Equals(KeyWord))
                            {
                                f = true;
                                break;
                            }
                        }
                    }
                }

                return f;
            }
        }
    }
}
