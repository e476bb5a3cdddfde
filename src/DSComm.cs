/*
 * Wraps a displacement-sensor controller reached over Ethernet in one object whose methods return
 * an integer status: 0 for success, otherwise an ErrorInfo code or the code passed up by the
 * helper that failed. Construction builds two parallel stacks, each a SensorModel with its own
 * Ether* helpers, and both stacks share one Log. Open connects both stacks to the same address
 * with different ports and receive-buffer sizes, and Close disconnects both. Nearly every call
 * goes through the first stack; only measured waveform reads use the second. Public calls run
 * under a static lock, so calls on different instances also run one at a time, and each call logs
 * its own method name before delegating.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw;
using Omron.Evtarel.Modules.DisplacementSensorSDK.Function;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK
{
    /// <summary>
    /// Entry point for the sensor API. Every method reports failure through its return code, and
    /// out parameters are first set to an empty or default value so callers never see an unassigned
    /// result. The class implements IDisposable so that both connections and the shared log are
    /// released.
    /// </summary>
    public class DSComm : IDisposable
    {
        #region Enumerated Types for Declaration
        /// <summary>
        /// The task selector is sent to the sensor as its integer value: T1 to T4 are 0 to 3 and
        /// ALL is 4. Reordering or inserting members changes what ZeroReset and the measurement and
        /// judgement reads send.
        /// </summary>
        public enum Task
        {
            /// <summary>
            /// Task1
            /// </summary>
            T1 = 0x0000,
            /// <summary>
            /// Task2
            /// </summary>
            T2,
            /// <summary>
            /// Task3
            /// </summary>
            T3,
            /// <summary>
            /// Task4
            /// </summary>
            T4,
            /// <summary>
            /// TaskAll
            /// </summary>
            ALL,
        }
        /// <summary>
        /// Output selector for the storage reads, cast to an int from 0 to 3 before it is passed to
        /// the logging helper.
        /// </summary>
        public enum Out
        {
            /// <summary>
            /// output1
            /// </summary>
            O1 = 0x0000,
            /// <summary>
            /// output2
            /// </summary>
            O2,
            /// <summary>
            /// output3
            /// </summary>
            O3,
            /// <summary>
            /// output4
            /// </summary>
            O4,
        }
        /// <summary>
        /// Area selector for the waveform and raw-image reads. A1 is sent as 0 and A2 as 1.
        /// </summary>
        public enum Area
        {
            /// <summary>
            /// area1
            /// </summary>
            A1 = 0x0000,
            /// <summary>
            /// area2
            /// </summary>
            A2 = 0x0001,
        }
        /// <summary>
        /// Cast to 0 or 1 for ZeroReset, Timing and Reset. TurnLight inverts it before sending, so
        /// OFF does not map to 0 there.
        /// </summary>
        public enum Flag
        {
            /// <summary>
            /// OFF
            /// </summary>
            OFF = 0,

            /// <summary>
            /// ON
            /// </summary>
            ON = 1,
        }

        /// <summary>
        /// The only member; the constructor stores it in the version field, and nothing in this
        /// class branches on that field.
        /// </summary>
        public enum Version
        {
            /// <summary>
            /// ZW2
            /// </summary>
            ZW2 = 0,
        }

        /// <summary>
        /// B1 to B32 map to 0 to 31 and are cast straight to int for CopyBank and ChangeActiveBank.
        /// GetActiveBank casts the sensor's reply back, so a reply outside 0 to 31 becomes an
        /// unnamed enum value rather than an error.
        /// </summary>
        public enum Bank
        {
            /// <summary>
            /// Environment 1
            /// </summary>
            B1 = 0x00,
            /// <summary>
            /// Environment 2
            /// </summary>
            B2 = 0x01,
            /// <summary>
            /// Environment 3
            /// </summary>
            B3 = 0x02,
            /// <summary>
            /// Environment 4
            /// </summary>
            B4 = 0x03,
            /// <summary>
            /// Environment 5
            /// </summary>
            B5 = 0x04,
            /// <summary>
            /// Environment 6
            /// </summary>
            B6 = 0x05,
            /// <summary>
            /// Environment 7
            /// </summary>
            B7 = 0x06,
            /// <summary>
            /// Environment 8
            /// </summary>
            B8 = 0x07,
            /// <summary>
            /// Environment 9
            /// </summary>
            B9 = 0x08,
            /// <summary>
            /// Environment 10
            /// </summary>
            B10 = 0x09,
            /// <summary>
            /// Environment 11
            /// </summary>
            B11 = 0x0A,
            /// <summary>
            /// Environment 12
            /// </summary>
            B12 = 0x0B,
            /// <summary>
            /// Environment 13
            /// </summary>
            B13 = 0x0C,
            /// <summary>
            /// Environment 14
            /// </summary>
            B14 = 0x0D,
            /// <summary>
            /// Environment 15
            /// </summary>
            B15 = 0x0E,
            /// <summary>
            /// Environment 16
            /// </summary>
            B16 = 0x0F,
            /// <summary>
            /// Environment 17
            /// </summary>
            B17 = 0x10,
            /// <summary>
            /// Environment 18
            /// </summary>
            B18 = 0x11,
            /// <summary>
            /// Environment 19
            /// </summary>
            B19 = 0x12,
            /// <summary>
            /// Environment 20
            /// </summary>
            B20 = 0x13,
            /// <summary>
            /// Environment 21
            /// </summary>
            B21 = 0x14,
            /// <summary>
            /// Environment 22
            /// </summary>
            B22 = 0x15,
            /// <summary>
            /// Environment 23
            /// </summary>
            B23 = 0x16,
            /// <summary>
            /// Environment 24
            /// </summary>
            B24 = 0x17,
            /// <summary>
            /// Environment 25
            /// </summary>
            B25 = 0x18,
            /// <summary>
            /// Environment 26
            /// </summary>
            B26 = 0x19,
            /// <summary>
            /// Environment 27
            /// </summary>
            B27 = 0x1A,
            /// <summary>
            /// Environment 28
            /// </summary>
            B28 = 0x1B,
            /// <summary>
            /// Environment 29
            /// </summary>
            B29 = 0x1C,
            /// <summary>
            /// Environment 30
            /// </summary>
            B30 = 0x1D,
            /// <summary>
            /// Environment 31
            /// </summary>
            B31 = 0x1E,
            /// <summary>
            /// Environment 32
            /// </summary>
            B32 = 0x1F,
        }
        #endregion

        /// <summary>
        /// LabelNo Min
        /// </summary>
        internal const int LABELNO_MIN = 1;
        /// <summary>
        /// LabelNo Max
        /// </summary>
        internal const int LABELNO_MAX = 16777215;
        /// <summary>
        /// Data number Min
        /// </summary>
        internal const int STARTNO_MIN = 0;
        /// <summary>
        /// Data number Max
        /// </summary>
        internal const int STARTNO_MAX = 1999999;
        /// <summary>
        /// Quantity Min
        /// </summary>
        internal const int OUTPUTNUM_MIN = 1;
        /// <summary>
        /// Quantity Max
        /// </summary>
        internal const int OUTPUTNUM_MAX = 2000000;
        /// <summary>
        /// Communication retry count
        /// </summary>
        internal const int RETRY_COUNT = 3;

        /// <summary>
        /// Set once by the public constructor. It is internal and is not read anywhere else in this
        /// class.
        /// </summary>
        internal DSComm.Version version;
        /// <summary>
        /// Index 0 backs the first connection and index 1 the second. The constructor points each
        /// model's comm object back at this instance and at the shared log.
        /// </summary>
        private SensorModel[] model = new SensorModel[2];
        /// <summary>
        /// One log shared by both models. Open begins it with the dotted address, Close ends it,
        /// and Dispose disposes it.
        /// </summary>
        private Log commLog;
        /// <summary>
        /// Connection helpers. Open connects both and Close disconnects both. Index 0 also answers
        /// the timeout, version, serial-number and sensor-type queries.
        /// </summary>
        private EtherInitial[] initial = new EtherInitial[2];
        /// <summary>
        /// System helpers. Only index 0 is used, for reboot, factory reset, names, system data and
        /// the numbered sensor parameters.
        /// </summary>
        private EtherSystems[] systems = new EtherSystems[2];
        /// <summary>
        /// Sensing-control helpers for zero reset, timing, reset, memory clear, light and
        /// calibration. Only index 0 is used.
        /// </summary>
        private EtherSensingCtrl[] sensingCtrl = new EtherSensingCtrl[2];
        /// <summary>
        /// Setting helpers that read and write per-unit bank data. Only index 0 is used.
        /// </summary>
        private EtherSetting[] setting = new EtherSetting[2];
        /// <summary>
        /// Sensing helpers. Index 0 serves measurement values, judgements and raw images. Index 1
        /// serves measured waveforms over the second connection, which has the larger receive
        /// buffer.
        /// </summary>
        private EtherSensing[] sensing = new EtherSensing[2];
        /// <summary>
        /// Used only through index 0, to read the measurement base cycle.
        /// </summary>
        private EtherMeasure[] measure = new EtherMeasure[2];
        /// <summary>
        /// Logging helpers for internal storage and high-speed streaming. Only index 0 is used.
        /// </summary>
        private EtherLogging[] logging = new EtherLogging[2];
        /// <summary>
        /// Bank helpers for clear, copy, query and change. Only index 0 is used.
        /// </summary>
        private EtherBank[] bank = new EtherBank[2];
        /// <summary>
        /// Transfer helpers that read and write the raw system and bank blocks for backup and
        /// restore. Only index 0 is used.
        /// </summary>
        private EtherTransfer[] transfer = new EtherTransfer[2];

        /// <summary>
        /// Static, so it serializes API calls from every instance in the process, not only from
        /// this one.
        /// </summary>
        private static readonly object lockApi = new object();
        /// <summary>
        /// Static lock around the one-shot disconnect notification in DisConnectDelegate.
        /// </summary>
        private static readonly object lockDisConnectDelegate = new object();
        /// <summary>
        /// The caller's callback from Open. It is cleared the first time it fires, so it runs at
        /// most once per Open.
        /// </summary>
        private DisConnectDelegate disConnectDelegateMethod;
        /// <summary>
        /// The caller's callback for streamed data. It is assigned only after streaming starts
        /// successfully and is cleared by StopHighSpeedDataCommunication.
        /// </summary>
        private LoggingDataDelegate loggingDataDelegateMethod;
        /// <summary>
        /// Read from sensor parameter 41057 when streaming starts. Multiplied by logOutNum, it
        /// gives the number of structs expected in each streamed block.
        /// </summary>
        private ushort logSaveNum = 0;
        /// <summary>
        /// The number of nonzero flag bytes in sensor parameter 41058, counted when streaming
        /// starts.
        /// </summary>
        private int logOutNum = 0;
        /// <summary>
        /// Set by Open when the hardware type starts with an entry of highPixelTypes. It raises the
        /// second connection's default buffer size and allows the timeout scaling. Open resets it
        /// to false before each connect.
        /// </summary>
        internal bool isHighPixel = false;

        /// <summary>
        /// ZW-8 Main body type
        /// </summary>
        private readonly string[] highPixelTypes = new string[] {"ZW-8"};

        /// <summary>
        /// The type string reported by the first connection. It is empty before Open and after
        /// Close, and IsSupported treats an empty value as accepting any model.
        /// </summary>
        public string HardwareType { get; private set; }

        /// <summary>
        /// Private, so callers must supply a Version and so always get both stacks built.
        /// </summary>
        private DSComm() { }

        /// <summary>
        /// Builds stack 0 and then stack 1 in the same order: the model first, then its nine
        /// helpers, each bound to that model. The log is created once, between model 0 and its
        /// helpers. If any step throws, the models and the log that exist so far are disposed and
        /// the exception is rethrown, so the caller never receives a partly built instance.
        /// </summary>
        public DSComm(DSComm.Version version)
        {
            this.version = version;
            // Stays empty until the first connection succeeds in Open.
            this.HardwareType = string.Empty;
            try
            {
                this.model[0] = new SensorModel();
                if (this.model[0] == null)
                {
                    throw new NullReferenceException("An instance of SensorModel is null.");
                }
                // The back-reference lets the model's comm layer reach this instance.
                this.model[0].comm.dsComm = this;

                this.commLog = new Log();
                if (this.commLog == null)
                {
                    throw new NullReferenceException("An instance of Log is null.");
                }
                // Model 1 is handed this same instance below, so both connections write into one
                // log.
                this.model[0].comm.commLog = this.commLog;

                this.initial[0] = new EtherInitial(this.model[0]);
                if (this.initial[0] == null)
                {
                    throw new NullReferenceException("An instance of EtherInitial is null.");
                }

                this.systems[0] = new EtherSystems(this.model[0]);
                if (this.systems[0] == null)
                {
                    throw new NullReferenceException("An instance of EtherSystems is null.");
                }

                this.sensingCtrl[0] = new EtherSensingCtrl(this.model[0]);
                if (this.sensingCtrl[0] == null)
                {
                    throw new NullReferenceException("An instance of EtherSensingCtrl is null.");
                }

                this.setting[0] = new EtherSetting(this.model[0]);
                if (this.setting[0] == null)
                {
                    throw new NullReferenceException("An instance of EtherSetting is null.");
                }

                this.sensing[0] = new EtherSensing(this.model[0]);
                if (this.sensing[0] == null)
                {
                    throw new NullReferenceException("An instance of EtherSensing is null.");
                }

                this.measure[0] = new EtherMeasure(this.model[0]);
                if (this.measure[0] == null)
                {
                    throw new NullReferenceException("An instance of EtherMeasure is null.");
                }

                this.logging[0] = new EtherLogging(this.model[0]);
                if (this.logging[0] == null)
                {
                    throw new NullReferenceException("An instance of EtherLogging is null.");
                }

                this.bank[0] = new EtherBank(this.model[0]);
                if (this.bank[0] == null)
                {
                    throw new NullReferenceException("An instance of EtherBank is null.");
                }

                this.transfer[0] = new EtherTransfer(this.model[0]);
                if (this.transfer[0] == null)
                {
                    throw new NullReferenceException("An instance of EtherTransfer is null.");
                }

                // The second stack mirrors the first, but it reuses the existing log instead of
                // creating another.
                this.model[1] = new SensorModel();
                if (this.model[1] == null)
                {
                    throw new NullReferenceException("An instance of SensorModel is null.");
                }
                this.model[1].comm.dsComm = this;
                this.model[1].comm.commLog = this.commLog;

                this.initial[1] = new EtherInitial(this.model[1]);
                if (this.initial[1] == null)
                {
                    throw new NullReferenceException("An instance of EtherInitial is null.");
                }

                this.systems[1] = new EtherSystems(this.model[1]);
                if (this.systems[1] == null)
                {
                    throw new NullReferenceException("An instance of EtherSystems is null.");
                }

                this.sensingCtrl[1] = new EtherSensingCtrl(this.model[1]);
                if (this.sensingCtrl[1] == null)
                {
                    throw new NullReferenceException("An instance of EtherSensingCtrl is null.");
                }

                this.setting[1] = new EtherSetting(this.model[1]);
                if (this.setting[1] == null)
                {
                    throw new NullReferenceException("An instance of EtherSetting is null.");
                }

                this.sensing[1] = new EtherSensing(this.model[1]);
                if (this.sensing[1] == null)
                {
                    throw new NullReferenceException("An instance of EtherSensing is null.");
                }

                this.measure[1] = new EtherMeasure(this.model[1]);
                if (this.measure[1] == null)
                {
                    throw new NullReferenceException("An instance of EtherMeasure is null.");
                }

                this.logging[1] = new EtherLogging(this.model[1]);
                if (this.logging[1] == null)
                {
                    throw new NullReferenceException("An instance of EtherLogging is null.");
                }

                this.bank[1] = new EtherBank(this.model[1]);
                if (this.bank[1] == null)
                {
                    throw new NullReferenceException("An instance of EtherBank is null.");
                }

                this.transfer[1] = new EtherTransfer(this.model[1]);
                if (this.transfer[1] == null)
                {
                    throw new NullReferenceException("An instance of EtherTransfer is null.");
                }
            }
            catch (Exception)
            {
                // Disposes model 1, then model 0, then the log, and sets each to null; the helpers
                // are not disposed on their own. The nulls make the finalizer's Dispose(false)
                // return at its first check.
                if (this.model[1] != null)
                {
                    this.model[1].Dispose();
                    this.model[1] = null;
                }
                if (this.model[0] != null)
                {
                    this.model[0].Dispose();
                    this.model[0] = null;
                }
                if (this.commLog != null)
                {
                    this.commLog.Dispose();
                    this.commLog = null;
                }
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        /// <summary> Implementation of IDisposable Interface </summary>
        private bool disposed = false;

        /// <summary>
        /// Standard dispose pattern. It returns at once if the log or either model is missing, or
        /// if disposal already ran. With disposing true it closes any open connection first, then
        /// disposes the log and both models. The finalizer path only marks the instance as
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.commLog == null || this.model[0] == null || this.model[1] == null) { return; } // for Unit Test
            if (this.disposed) { return; }
            if (disposing)
            {
                // Dispose managed resources here.
                if (this.initial[0].IsConnect() || this.initial[1].IsConnect())
                {
                    // Close takes the API lock and ends the log, so it has to run before commLog
                    // is disposed below.
                    Close();
                }
                this.commLog.Dispose();
                this.model[0].Dispose();
                this.model[1].Dispose();
            }
            // Set on both paths, so a repeated Dispose call does nothing.
            this.disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // After explicit disposal the finalizer is suppressed, so Dispose(false) will not run
            // later.
            System.GC.SuppressFinalize(this);
        }

        ~DSComm()
        {
            // Runs only if Dispose was never called. It passes false so that no managed objects
            // are touched from the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Connects both channels to the four-byte address given. It closes any existing pair,
        /// connects the first channel, reads the hardware type, and then connects the second
        /// channel with settings that may depend on that type. It returns 0, or the code of the
        /// connect that failed. If the second connect fails, the first is disconnected so no
        /// half-open pair remains. The method argument becomes the disconnect callback.
        /// </summary>
        public int Open(byte[] ipAddress, DisConnectDelegate method)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.initial[0] == null || this.initial[1] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                // A null array, or one whose length is not 4, is rejected before any existing
                // connection is touched.
                if (ipAddress == null || ipAddress.Length != 4)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }

                // Closing first blanks HardwareType and ends the previous log, so the new log
                // below starts cleanly.
                if (this.initial[0].IsConnect() || this.initial[1].IsConnect())
                {
                    Close();
                }
                // Reset so the first call to GetOpenOptionSettings returns the standard defaults,
                // with a second buffer of 512.
                this.isHighPixel = false;               

                // Determine the open option parameters for the first connection
                int[] initInfo = GetOpenOptionSettings();

                // Invariant culture keeps the dotted form free of locale-specific formatting.
                string ip = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
                    ipAddress[0], ipAddress[1], ipAddress[2], ipAddress[3]);

                // Begins the log for this address; Close ends it.
                this.commLog.BeginOutputLog(ip);
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);

                // Stored before connecting, because both connections are given DisConnectDelegate,
                // which reads this field.
                this.disConnectDelegateMethod = method;
                string hardwareType = string.Empty;
                string systemPlugIn = string.Empty;
                int ret = 0;
                // The first connect uses the port at index 0 and the buffer at index 2 of
                // initInfo, and reports the hardware type and system plug-in through its out
                // arguments.
                ret = this.initial[0].ConnectSensor(ipAddress, initInfo[0], initInfo[2], out hardwareType, out systemPlugIn, this.DisConnectDelegate);

                if (ret != 0)
                {
                    return ret;
                }
                // Assigned only on success, so a failed first connect leaves the property as Close
                // left it: empty.
                this.HardwareType = hardwareType;

                // An ordinal, case-insensitive prefix test, so a type that begins with a lowercase
                // "zw-8" also matches. On a match the settings are read again, and the second
                // buffer becomes 752 instead of 512 unless the ini file sets it.
                foreach (string highPixelType in highPixelTypes)
                {
                    if(hardwareType.StartsWith(highPixelType, StringComparison.OrdinalIgnoreCase))
                    {
                        // ZW-8  high pixel 
                        // Setting value at the second time Open
                        this.isHighPixel = true;
                        initInfo = GetOpenOptionSettings();
                        break;
                    }
                }
                // Second Time Open
                ret = this.initial[1].ConnectSensor(ipAddress, initInfo[1], initInfo[3], out hardwareType, out systemPlugIn, this.DisConnectDelegate);

                if (ret != 0)
                {
                    // Disconnects the first channel so that the pair is never left half-open.
                    // HardwareType keeps the value from the first connect.
                    this.initial[0].DisConnectSensor();
                    return ret;
                }
                
                if (this.isHighPixel)
                {
                    // Reads only connection 0's timeout, and scales only when that value still
                    // equals the configured default; a timeout already changed stays as it is. For
                    // example, a default of 10000 becomes 40000 on both connections.
                    int timeout = this.initial[0].GetCommTimeOutValue();

                    if (timeout == Properties.Settings.Default.CommRecvTimeout)
                    {
                        // 4 times the default communication timeout on ZW-8
                        this.initial[0].SetCommTimeOutValue(timeout * 4);
                        this.initial[1].SetCommTimeOutValue(timeout * 4);
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Use Open Method In CommHelper At Time Of First And Second Time To Determine The Initialization Parameters
        /// </summary>
        /// <returns>
        /// For 0 Index
        ///     0 : portNo1
        ///     1 : portNo2
        ///     2 : rcvBuffSize1
        ///     3 : rcvBuffSize2
        /// </returns>
        private int[] GetOpenOptionSettings()
        {
            // Maps each ini key prefix, including its equals sign, to a slot in initInfo.
            // rcvBuffSize2 and rcvBuffSize_WaveData both write slot 3, so whichever of the two
            // appears later in the file wins.
            object[,] ConfigWord = new object[,]{
                {"portNo1="             , 0},
                {"portNo2="             , 1},
                {"rcvBuffSize1="        , 2},
                {"rcvBuffSize2="        , 3},
                {"rcvBuffSize_WaveData=", 3}
            };

            // Defaults used when there is no ini file, or for any key the file leaves out.
            int[] initInfo = new int[]
            {
                9600, //1st Time Open's PortNo
                9602, //2nd Time Open's PortNo
                0,    //1st Time Open's BufferSize
                512   //2nd Time Open's BufferSize
            };
            if (this.isHighPixel)
            {
                // The high-pixel default for the second buffer is applied before the file is read,
                // so a file value still overrides it.
                initInfo[3] = 752;
            }
            // Looks for DSComm.ini in the directory of the executing assembly; the path is joined
            // with a backslash.
            string iniFilePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\DSComm.ini";

            // With no file, the defaults above are returned unchanged.
            if (!System.IO.File.Exists(iniFilePath)) { return initInfo; }
            using (System.IO.StreamReader sr = System.IO.File.OpenText(iniFilePath))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // All spaces are removed, so "portNo1 = 9700" matches "portNo1=". Tabs are not
                    // removed, and a key preceded by a tab does not match.
                    line = line.Replace(" ", "");
                    // Empty lines, and lines starting with ";" or "#", are treated as comments and
                    // skipped.
                    if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    {
                        continue;
                    }

                    for (int i = 0; i < ConfigWord.GetLength(0); i++)
                    {
                        // The first key in the table that the line starts with is used, and the
                        // break stops the search there. A later line with the same key overwrites
                        // the earlier value.
                        if (line.StartsWith((string)ConfigWord[i, 0]))
                        {
                            string readData = line.Substring(((string)ConfigWord[i, 0]).Length);
                            try
                            {
                                // The rest of the line is parsed as an int; for example,
                                // "rcvBuffSize2=1024" sets slot 3 to 1024. Empty, non-numeric or
                                // out-of-range text leaves the previous value in the slot.
                                initInfo[(int)ConfigWord[i, 1]] = Convert.ToInt32(readData);
                            }
                            catch (FormatException) { /* Invalid values in the settings file are ignored */ }
                            catch (OverflowException) { /* Invalid values in the settings file are ignored */ }
                            break;
                        }
                    }
                }
            }
            return initInfo;
        }

        /// <summary>
        /// Given to both connections as their disconnect handler. Under its own static lock it
        /// calls the caller's callback once and clears it, so later triggers from either connection
        /// return early. It then closes both connections through Close, which also takes the API
        /// lock.
        /// </summary>
        private void DisConnectDelegate()
        {
            lock (lockDisConnectDelegate)
            {
                // The connection was interrupted by the sensor: notify the caller once, then close both connections.
                if (this.disConnectDelegateMethod == null) { return; }
                this.disConnectDelegateMethod();
                this.disConnectDelegateMethod = null; // Prevent repeated notification
                Close();
            }
        }

        /// <summary>
        /// Disconnects both channels even when the first disconnect fails, blanks HardwareType and
        /// ends the log. It returns 0 if both succeed, otherwise the first channel's code, and the
        /// second channel's code only when the first succeeded.
        /// </summary>
        public int Close()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.initial[0] == null || this.initial[1] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                this.HardwareType = string.Empty;
                int ret1 = this.initial[0].DisConnectSensor();
                int ret2 = this.initial[1].DisConnectSensor();

                int ret = 0;

                if (ret1 != 0)
                {
                    ret = ret1; // Returns the result of the first connection, otherwise of the second
                }
                else if (ret2 != 0)
                {
                    ret = ret2;
                }
                this.commLog.EndOutputLog();
                return ret;
            }
        }

        /// <summary>
        /// Reports only connection 0's timeout. SetTimeOutValue and Open always change both
        /// connections together.
        /// </summary>
        public int GetTimeOutValue(out int timeout)
        {
            lock (DSComm.lockApi)
            {
                timeout = 0;
                if (this.commLog == null || this.initial[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                timeout = this.initial[0].GetCommTimeOutValue();
                return 0;
            }
        }

        public int SetTimeOutValue(int timeout)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.initial[0] == null || this.initial[1] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                // Accepts 10000 to 600000 inclusive. For example, 9999 returns InvalidParameter
                // and changes neither connection.
                if (timeout < 10000 || 600000 < timeout)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                this.initial[0].SetCommTimeOutValue(timeout);
                this.initial[1].SetCommTimeOutValue(timeout);
                return 0;
            }
        }

        /// <summary>
        /// Asks the controller to restart. Only on success does it also close both connections and
        /// end the log; on failure the connections stay open.
        /// </summary>
        public int RebootController()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);

                int result = this.systems[0].RestartSensor();
                if (result == 0)
                {
                    Close();
                }

                return result;
            }
        }

        /// <summary>
        /// Initializes the settings and then saves them. If initialization fails, the save is not
        /// tried and that step's code is returned.
        /// </summary>
        public int ReturnToFactorySetting()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                int ret = this.systems[0].InitializeSensorSetting();
                if (ret != 0)
                {
                    return ret;
                }
                ret = this.systems[0].SaveSensorSettings();
                if (ret != 0)
                {
                    return ret;
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads the long version string through the first connection. SetBackupData uses the same
        /// string, with its first five characters compared against a backup's version.
        /// </summary>
        public int GetSoftwareVersion(out string version)
        {
            lock (DSComm.lockApi)
            {
                version = string.Empty;
                if (this.commLog == null || this.initial[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.initial[0].GetSensorLongVersion(out version);
            }
        }

        public int GetSensorSerialNumber(out string serialNo)
        {
            lock (DSComm.lockApi)
            {
                serialNo = string.Empty;
                if (this.commLog == null || this.initial[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.initial[0].GetHeadSerialNo(out serialNo);
            }
        }

        public int GetSensorName(out string sensorName)
        {
            lock (DSComm.lockApi)
            {
                sensorName = string.Empty;
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].GetSensorName(out sensorName);
            }
        }

        public int SetSensorName(string sensorName)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].SetSensorName(sensorName);
            }
        }

        /// <summary>
        /// Reads sensor parameter 41002 as a ushort into systemErrorNum.
        /// </summary>
        public int GetError(out ushort systemErrorNum)
        {
            lock (DSComm.lockApi)
            {
                systemErrorNum = 0;
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].GetSensorParameter(41002, out systemErrorNum);
            }
        }

        /// <summary>
        /// Sends the flag and the task as their integer values; Task.ALL goes out as 4.
        /// </summary>
        public int ZeroReset(DSComm.Flag flag, DSComm.Task task)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.sensingCtrl[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.sensingCtrl[0].ZeroReset((int)flag, (int)task);
            }
        }

        public int Timing(DSComm.Flag flag)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.sensingCtrl[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.sensingCtrl[0].Timing((int)flag);
            }
        }

        public int Reset(DSComm.Flag flag)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.sensingCtrl[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.sensingCtrl[0].Reset((int)flag);
            }
        }

        public int ClearMemory()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.sensingCtrl[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.sensingCtrl[0].ClearMemory();
            }
        }

        public int TurnLight(DSComm.Flag flag)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.sensingCtrl[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                // The mapping is inverted for TurnOffLight: OFF sends 1 and ON sends 0.
                int setFlag = 0;
                if (flag == Flag.OFF)
                {
                    // To turn off lights, Set Type = 1
                    setFlag = 1;
                }
                return this.sensingCtrl[0].TurnOffLight(setFlag);
            }
        }

        public int CalibrateSensor()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.sensingCtrl[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.sensingCtrl[0].CalibrateSensor();
            }
        }

        /// <summary>
        /// dataNo is passed to the system helper without range checks; any checking happens there.
        /// </summary>
        public int GetSystemData(int dataNo, out int value)
        {
            lock (DSComm.lockApi)
            {
                value = 0;
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].GetSystemData(dataNo, out value);
            }
        }

        public int SetSystemData(int dataNo, int value)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].SetSystemData(dataNo, value);
            }
        }

        /// <summary>
        /// unitNo and dataNo are passed to the unit-parameter read without range checks here.
        /// </summary>
        public int GetBankData(int unitNo, int dataNo, out int value)
        {
            lock (DSComm.lockApi)
            {
                value = 0;
                if (this.commLog == null || this.setting[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.setting[0].GetUnitParameter(unitNo, dataNo, out value);
            }
        }

        public int SetBankData(int unitNo, int dataNo, int value)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.setting[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.setting[0].SetUnitParameter(unitNo, dataNo, value);
            }
        }

        /// <summary>
        /// Builds a backup image: the system block followed by bank blocks for unit 0 upward, in
        /// the order SetBackupData reads them. The number of units comes from byte 544 of the
        /// system block: 0 selects 8 units and any other value selects 9. Any failed read returns
        /// its code and leaves binaryData as an empty array.
        /// </summary>
        public int GetBackupData(out byte[] binaryData)
        {
            lock (DSComm.lockApi)
            {
                binaryData = new byte[0];
                if (this.commLog == null || this.setting[0] == null || this.transfer[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);

                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    // Get system data.
                    byte[] dataBody = new byte[0];
                    int ret = this.transfer[0].GetSensorSystemData(out dataBody);
                    if (ret != 0)
                    {
                        return ret;
                    }
                    ms.Write(dataBody, 0, dataBody.Length);

                    // Distance dependence setting.
                    byte distanceDependence = dataBody[544];

                    // For example, if byte 544 is 2, unitNum is 9, and banks 0 to 8 are appended
                    // after the system block.
                    int unitNum = 0;
                    if (distanceDependence == 0)
                    {
                        // Distance dependence 0: processing units 0 to 7.
                        unitNum = 8;
                    }
                    else
                    {
                        // Except distance dependence 0.
                        unitNum = 9;
                    }
                    for (int i = 0; i < unitNum; i++)
                    {
                        ret = this.transfer[0].GetSensorBankData(i, out dataBody);
                        if (ret != 0)
                        {
                            return ret;
                        }
                        ms.Write(dataBody, 0, dataBody.Length);
                    }
                    // The array is taken only after every unit has been read, so a partial image
                    // is never returned.
                    binaryData = ms.ToArray();
                } // release MemoryStream.
                return 0;
            }
        }

        /// <summary>
        /// Validates a backup image and then writes it. The checks, all made before anything is
        /// written, are: at least 1920 bytes; a model number in bytes 2 to 3 that matches the
        /// connected sensor type; a version in bytes 4 to 5 that is not newer than the sensor; and
        /// a total length that fits the layout. A null array returns MethodExecFailed, not
        /// InvalidParameter. If a write fails partway, its code is returned and the blocks already
        /// written stay on the sensor.
        /// </summary>
        public int SetBackupData(byte[] binaryData)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.initial[0] == null || this.setting[0] == null || binaryData == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (binaryData.Length < 1920) { return (int)ErrorInfo.InvalidParameter; }

                // Obtain the sensor model the backup data was written from.
                ushort modelNo = BitConverter.ToUInt16(binaryData, 2);

                // Obtain backup data version.
                int version = (binaryData[4] << 8) | binaryData[5];

                // Obtain distance dependence settings.
                byte disDepSettingVal = binaryData[544];

                // Obtain sensor information.
                string sensorType;
                // Matches against the type reported by the first connection, not against the
                // HardwareType property.
                int ret = this.initial[0].GetSensorType(out sensorType);
                if (ret != 0)
                {
                    return ret;
                }

                // The bank data size depends on the model
                int sensorBankDataSize = 0;
                // Selects the bank block size for the model. The prefix tests use the default
                // StartsWith, which is case-sensitive and culture-sensitive, unlike the ordinal,
                // case-insensitive test in Open.
                switch (modelNo)
                {
                    case 0x20: // ZW-7
                        if (!sensorType.StartsWith("ZW-7"))
                        {
                            return (int)ErrorInfo.InvalidParameter;
                        }
                        sensorBankDataSize = 1920;
                        break;
                    case 0x40: // ZW-5
                        if (!sensorType.StartsWith("ZW-5"))
                        {
                            return (int)ErrorInfo.InvalidParameter;
                        }
                        sensorBankDataSize = 1920;
                        break;
                    case 0x60: // ZW-8
                        if (!sensorType.StartsWith("ZW-8"))
                        {
                            return (int)ErrorInfo.InvalidParameter;
                        }
                        sensorBankDataSize = 2688;
                        break;
                    default: // unknown model
                        return (int)ErrorInfo.InvalidParameter;
                }

                // Confirm with the head version.
                string sensorLongVersion;
                ret = this.initial[0].GetSensorLongVersion(out sensorLongVersion);
                if (ret != 0)
                {
                    return ret;
                }
                // For example, version 0x0125 becomes "0125". If the sensor string began "01.24",
                // the target would be "0124", and "0125" compares greater, so the image is
                // rejected. Equal versions pass.
                string modelVersion = version.ToString("X4");
                string targetVersion = sensorLongVersion.Substring(0, 5).Replace(".", "");
                if (modelVersion.CompareTo(targetVersion) > 0)
                {
                    // Backup data from a newer version than the sensor cannot be written.
                    return (int)ErrorInfo.InvalidParameter;
                }

                // A buffer shorter than its layout (see the totals below) is refused before anything
                // is written.
                if (binaryData.Length < 1920 + (disDepSettingVal == 0 ? 8 * sensorBankDataSize : sensorBankDataSize + 8 * 1920))
                {
                    // With distance dependence 0 the minimum is 1920 + 8 × 2688 = 23424 bytes for
                    // a ZW-8 image, and 1920 + 8 × 1920 = 17280 for the others. Bytes beyond the
                    // layout are ignored.
                    return (int)ErrorInfo.InvalidParameter;
                }
                // Setting of acquired data.
                byte[] sensorSystemData = new byte[1920];
                int offset = 0;
                // The first 1920 bytes are always the system block, whatever the model.
                Array.Copy(binaryData, offset, sensorSystemData, 0, sensorSystemData.Length);
                offset += sensorSystemData.Length; // Update offset to read.
                // System information data.
                ret = this.transfer[0].SetSensorSystemData(sensorSystemData);
                if (ret != 0)
                {
                    return ret;
                }
                //
                // Obtain the number of the processing unit.
                //
                int unitNum = 0;
                if (disDepSettingVal == 0)
                {
                    // Distance dependence 0: fixed processing units (0 to 7).
                    unitNum = 8;
                    // One buffer is reused, and each pass overwrites it with the next slice, so
                    // unit i starts at 1920 + i × sensorBankDataSize. For ZW-8, unit 3 starts at
                    // 1920 + 3 × 2688 = 9984.
                    byte[] sensorBankData = new byte[sensorBankDataSize];
                    for (int i = 0; i < unitNum; i++)
                    {
                        Array.Copy(binaryData, offset, sensorBankData, 0, sensorBankData.Length);
                        offset += sensorBankData.Length; // Update offset to read.
                        ret = this.transfer[0].SetSensorBankData(i, sensorBankData);
                        if (ret != 0)
                        {
                            return ret;
                        }
                    }
                }
                else
                {
                    // Otherwise there are nine units. Unit 0 has the model's bank size, and units
                    // 1 to 8 are 1920 bytes each. A ZW-8 buffer totals 1920 + 2688 + 8 × 1920 =
                    // 19968 bytes, and a ZW-7 or ZW-5 buffer totals 19200.
                    unitNum = 9;
                    int bankIndex = 0;
                    // Processing unit 0 as the distance to data sharing.
                    byte[] sensorDistDepBankData = new byte[sensorBankDataSize];
                    // Unit 0 takes the model's bank size, which for ZW-8 is 2688 bytes and not
                    // 1920.
                    Array.Copy(binaryData, offset, sensorDistDepBankData, 0, sensorDistDepBankData.Length);
                    offset += sensorDistDepBankData.Length; // Update offset to read.
                    ret = this.transfer[0].SetSensorBankData(bankIndex, sensorDistDepBankData);
                    if (ret != 0)
                    {
                        return ret;
                    }
                    bankIndex++;
                    // Remaining processing units.
                    byte[] sensorBankData = new byte[1920];
                    for (; bankIndex < unitNum; bankIndex++)
                    {
                        Array.Copy(binaryData, offset, sensorBankData, 0, sensorBankData.Length);
                        offset += sensorBankData.Length; // Update offset to read.
                        ret = this.transfer[0].SetSensorBankData(bankIndex, sensorBankData);
                        if (ret != 0)
                        {
                            return ret;
                        }
                    }
                }
                return 0;
            }
        }

        public int InitializeSetting()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                // Only initializes the settings; unlike ReturnToFactorySetting, it does not save
                // them afterwards.
                return this.systems[0].InitializeSensorSetting();
            }
        }

        public int InitializeCurrentBankSetting()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.bank[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                // Clears the current bank through the bank helper's ClearBank.
                return this.bank[0].ClearBank();
            }
        }

        public int SaveSettings()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].SaveSensorSettings();
            }
        }

        public int CopyBank(DSComm.Bank srcBankNo, DSComm.Bank dstBankNo)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.bank[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                // Both enums are cast straight to int, so B1 goes out as 0 and B32 as 31.
                return this.bank[0].CopyBank((int)srcBankNo, (int)dstBankNo);
            }
        }

        public int GetActiveBank(out DSComm.Bank bankNo)
        {
            lock (DSComm.lockApi)
            {
                // Stays B1 when the helper fails; the reply is cast only on success.
                bankNo = DSComm.Bank.B1;
                if (this.commLog == null || this.bank[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                int bankNumber = 0;
                int ret = this.bank[0].GetActiveBank(out bankNumber);
                if (ret == 0)
                {
                    bankNo = (DSComm.Bank)bankNumber;
                }
                return ret;
            }
        }

        public int ChangeActiveBank(DSComm.Bank bankNo)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.bank[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
              
                return this.bank[0].ChangeActiveBank((int)bankNo);
            }
        }

        /// <summary>
        /// The internal overloads read any numbered sensor parameter; the type of the out argument
        /// chooses the overload. Unlike the public methods, they do not check for a missing log or
        /// helper before use.
        /// </summary>
        internal int GetSensorParameter(int sysNo, out Int16 data)
        {
            lock (DSComm.lockApi)
            {
                commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].GetSensorParameter(sysNo, out data);
            }
        }

        internal int GetSensorParameter(int sysNo, out UInt16 data)
        {
            lock (DSComm.lockApi)
            {
                commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].GetSensorParameter(sysNo, out data);
            }
        }

        internal int GetSensorParameter(int sysNo, out Int32 data)
        {
            lock (DSComm.lockApi)
            {
                commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].GetSensorParameter(sysNo, out data);
            }
        }

        internal int GetSensorParameter(int sysNo, out UInt32 data)
        {
            lock (DSComm.lockApi)
            {
                commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].GetSensorParameter(sysNo, out data);
            }
        }

        internal int GetSensorParameter(int sysNo, out Byte[] data)
        {
            lock (DSComm.lockApi)
            {
                commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.systems[0].GetSensorParameter(sysNo, out data);
            }
        }

        /// <summary>
        /// Passes the task as its integer value; measureValue stays an empty array unless the
        /// helper fills it.
        /// </summary>
        public int GetMeasurementValue(Task task, out int[] measureValue)
        {
            lock (DSComm.lockApi)
            {
                measureValue = new int[0];
                if (this.commLog == null || this.sensing[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.sensing[0].GetMeasurementValue((int)task, out measureValue);
            }
        }

        public int GetJudgementValue(Task task, out int[] judgementValue)
        {
            lock (DSComm.lockApi)
            {
                judgementValue = new int[0];
                if (this.commLog == null || this.sensing[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.sensing[0].GetJudgementValue((int)task, out judgementValue);
            }
        }

        /// <summary>
        /// Reads the measured waveform for ZW-7 or ZW-5 types through the second connection; the
        /// check passes for any type before Open. It expects a WaveDataHeader_148 header followed
        /// by exactly 256 four-byte values. A short buffer or a wrong count is requested again up
        /// to RETRY_COUNT times, which is four requests in all, and then DriverInternalFailure is
        /// returned. Errors from the helper itself are returned at once, without a retry.
        /// </summary>
        public unsafe int GetMeasureWaveData(Area area, out MeasureWaveData waveData)
        {
            lock (DSComm.lockApi)
            {
                waveData = null;
                if (this.commLog == null || this.sensing[1] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (!IsSupported(new string[] { "ZW-7", "ZW-5" }))
                {
                    return (int)ErrorInfo.NotSupported;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                int retryCount = 0;
                while (true)
                {
                    byte[] binaryData = new byte[0];
                    int ret = this.sensing[1].GetMeasureWaveData((int)area, out binaryData);
                    if (ret != 0)
                    {
                        return ret;
                    }
                    if (binaryData == null) { return (int)ErrorInfo.MethodExecFailed; }   // for Unit Test

                    int waveDataHeaderSize = sizeof(WaveDataHeader_148);
                    if (binaryData.Length < waveDataHeaderSize)
                    {
                        if (retryCount < RETRY_COUNT) { retryCount++; continue; } // In the event that can be obtained insufficient binary data
                        return (int)ErrorInfo.DriverInternalFailure;     // binaryData cannot be obtained from the data correctly
                    }
                    int offset = 0;
                    fixed (byte* p = binaryData)
                    {
                        WaveDataHeader_148* waveDataHeader = (WaveDataHeader_148*)p; // header at the top of the data
                        offset += waveDataHeaderSize;
                        // Integer division: a payload of 1024 to 1027 bytes gives 256, and any 1
                        // to 3 leftover bytes are ignored.
                        uint waveDataNum = Convert.ToUInt32(binaryData.Length - waveDataHeaderSize) / 4;
                        if (waveDataNum != 256)
                        {
                            if (retryCount < RETRY_COUNT) { retryCount++; continue; } // In the event that can be obtained insufficient binary data
                            return (int)ErrorInfo.DriverInternalFailure;     // binaryData cannot be obtained from the data correctly
                        }
                        int[] waveValues = new int[waveDataNum];
                        for (int i = 0; i < waveDataNum; i++)
                        {
                            // Each value is read in the platform's byte order, starting just after
                            // the header.
                            waveValues[i] = BitConverter.ToInt32(binaryData, offset);
                            offset += 4;
                        }
                        // The header struct is copied from the pinned buffer by dereferencing the
                        // pointer, so waveData does not refer back to binaryData.
                        waveData = new MeasureWaveData(*waveDataHeader) { WaveDatas = waveValues };
                        break;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// The ZW-8 variant expects 1024 two-byte values after the same header size, that is, a
        /// payload of 2048 or 2049 bytes. Each Int16 is sign-extended into the int array.
        /// </summary>
        public unsafe int GetMeasureWaveData(Area area, out MeasureWaveData2 waveData)
        {
            lock (DSComm.lockApi)
            {
                // High pixel support
                waveData = null;
                if (this.commLog == null || this.sensing[1] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (!IsSupported(new string[] { "ZW-8" }))
                {
                    return (int)ErrorInfo.NotSupported;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                int retryCount = 0;
                while (true)
                {
                    byte[] binaryData = new byte[0];
                    int ret = this.sensing[1].GetMeasureWaveData((int)area, out binaryData);
                    if (ret != 0)
                    {
                        return ret;
                    }
                    if (binaryData == null) { return (int)ErrorInfo.MethodExecFailed; }   // for Unit Test

                    int waveDataHeaderSize = sizeof(WaveDataHeader_148);
                    if (binaryData.Length < waveDataHeaderSize)
                    {
                        if (retryCount < RETRY_COUNT) { retryCount++; continue; } // In the event that can be obtained insufficient binary data
                        return (int)ErrorInfo.DriverInternalFailure;     // binaryData cannot be obtained from the data correctly
                    }
                    int offset = 0;
                    fixed (byte* p = binaryData)
                    {
                        WaveDataHeader_148* waveDataHeader = (WaveDataHeader_148*)p; // header at the top of the data
                        offset += waveDataHeaderSize;
                        // For example, a 2048-byte payload gives 2048 / 2 = 1024 values and is
                        // accepted; a 2046-byte payload gives 1023 values and triggers a retry.
                        uint waveDataNum = Convert.ToUInt32(binaryData.Length - waveDataHeaderSize) / 2;
                        if (waveDataNum != 1024)
                        {
                            if (retryCount < RETRY_COUNT) { retryCount++; continue; } // In the event that can be obtained insufficient binary data
                            return (int)ErrorInfo.DriverInternalFailure;     // binaryData cannot be obtained from the data correctly
                        }
                        int[] waveValues = new int[waveDataNum];
                        for (int i = 0; i < waveDataNum; i++)
                        {
                            waveValues[i] = BitConverter.ToInt16(binaryData, offset);
                            offset += 2;
                        }
                        waveData = new MeasureWaveData2(*waveDataHeader) { WaveDatas = waveValues };
                        break;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads a raw image for ZW-7 or ZW-5 types through the first connection. It expects a
        /// WaveDataHeader_124 header followed by at most 2048 two-byte values. Fewer values,
        /// including none, are accepted, so the length of WaveDatas varies. Only too short a header
        /// or more than 2048 values causes a retry, with the same limit as the waveform reads.
        /// </summary>
        public unsafe int GetRawImageData(Area area, out MeasureWaveData waveData)
        {
            lock (DSComm.lockApi)
            {
                waveData = null;
                if (this.commLog == null || this.sensing[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (!IsSupported(new string[] { "ZW-7", "ZW-5" }))
                {
                    return (int)ErrorInfo.NotSupported;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                int retryCount = 0;
                while (true)
                {
                    byte[] binaryData = new byte[0];
                    int ret = this.sensing[0].GetRawImageData((int)area, out binaryData);
                    if (ret != 0)
                    {
                        return ret;
                    }
                    if (binaryData == null) { return (int)ErrorInfo.MethodExecFailed; }   // for Unit Test

                    int waveDataHeaderSize = sizeof(WaveDataHeader_124);
                    if (binaryData.Length < waveDataHeaderSize)
                    {
                        if (retryCount < RETRY_COUNT) { retryCount++; continue; } // In the event that can be obtained insufficient binary data
                        return (int)ErrorInfo.DriverInternalFailure;     // binaryData cannot be obtained from the data correctly
                    }
                    int offset = 0;
                    fixed (byte* p = binaryData)
                    {
                        WaveDataHeader_124* waveDataHeader = (WaveDataHeader_124*)p; // header at the top of the data
                        offset += waveDataHeaderSize;
                        uint waveDataNum = Convert.ToUInt32(binaryData.Length - waveDataHeaderSize) / 2;
                        // Only the upper bound is checked here; a payload of 100 bytes gives 50
                        // values and succeeds.
                        if (2048 < waveDataNum)
                        {
                            if (retryCount < RETRY_COUNT) { retryCount++; continue; } // In the event that can be obtained insufficient binary data
                            return (int)ErrorInfo.DriverInternalFailure;     // binaryData cannot be obtained from the data correctly
                        }
                        int[] waveValues = new int[waveDataNum];
                        for (int i = 0; i < waveDataNum; i++)
                        {
                            waveValues[i] = BitConverter.ToInt16(binaryData, offset);
                            offset += 2;
                        }
                        waveData = new MeasureWaveData(*waveDataHeader) { WaveDatas = waveValues };
                        break;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// The ZW-8 variant of the raw image read. It uses the same header and bound as the
        /// ZW-7/ZW-5 version and differs only in returning MeasureWaveData2.
        /// </summary>
        public unsafe int GetRawImageData(Area area, out MeasureWaveData2 waveData)
        {
            lock (DSComm.lockApi)
            {
                waveData = null;
                if (this.commLog == null || this.sensing[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (!IsSupported(new string[] { "ZW-8" }))
                {
                    return (int)ErrorInfo.NotSupported;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                int retryCount = 0;
                while (true)
                {
                    byte[] binaryData = new byte[0];
                    int ret = this.sensing[0].GetRawImageData((int)area, out binaryData);
                    if (ret != 0)
                    {
                        return ret;
                    }
                    if (binaryData == null) { return (int)ErrorInfo.MethodExecFailed; }   // for Unit Test

                    int waveDataHeaderSize = sizeof(WaveDataHeader_124);
                    if (binaryData.Length < waveDataHeaderSize)
                    {
                        if (retryCount < RETRY_COUNT) { retryCount++; continue; } // In the event that can be obtained insufficient binary data
                        return (int)ErrorInfo.DriverInternalFailure;      // binaryData cannot be obtained from the data correctly
                    }
                    int offset = 0;
                    fixed (byte* p = binaryData)
                    {
                        WaveDataHeader_124* waveDataHeader = (WaveDataHeader_124*)p; // header at the top of the data
                        offset += waveDataHeaderSize;
                        uint waveDataNum = Convert.ToUInt32(binaryData.Length - waveDataHeaderSize) / 2;
                        if (2048 < waveDataNum)
                        {
                            if (retryCount < RETRY_COUNT) { retryCount++; continue; } // In the event that can be obtained insufficient binary data
                            return (int)ErrorInfo.DriverInternalFailure;     // binaryData cannot be obtained from the data correctly
                        }
                        int[] waveValues = new int[waveDataNum];
                        for (int i = 0; i < waveDataNum; i++)
                        {
                            waveValues[i] = BitConverter.ToInt16(binaryData, offset);
                            offset += 2;
                        }
                        waveData = new MeasureWaveData2(*waveDataHeader) { WaveDatas = waveValues };
                        break;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads the base cycle through measure helper 0. Like the other internal calls, it skips
        /// the missing-object checks.
        /// </summary>
        internal int GetMeasureBaseCycle(out int value)
        {
            lock (DSComm.lockApi)
            {
                commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.measure[0].GetMeasureBaseCycle(out value);
            }
        }

        /// <summary>
        /// cycle must be 0 to 1000 and count 1 to 2000000. With clear true, which is the default,
        /// stored data is cleared first, and if the clear fails, logging is not started. With clear
        /// false, new data is logged on top of what is already stored.
        /// </summary>
        public int StartStorage(int cycle, int count, bool clear = true)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test

                if (cycle < 0 || 1000 < cycle ||
                    count < OUTPUTNUM_MIN || OUTPUTNUM_MAX < count)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                int ret = 0;

                if (clear)
                {
                    ret = this.logging[0].ClearInternalLogData();
                    if (ret != 0)
                    {
                        return ret;
                    }
                }
                ret = this.logging[0].BeginInternalLogging(cycle, count);
                if (ret != 0)
                {
                    return ret;
                }
                return 0;
            }
        }

        /// <summary>
        /// Fills status and count from the logging helper; both stay 0 if the call fails early.
        /// </summary>
        public int GetStorageStatus(out int status, out int count)
        {
            lock (DSComm.lockApi)
            {
                status = 0;
                count = 0;
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.logging[0].GetInternalLogInfo(out status, out count);
            }
        }

        /// <summary>
        /// Same as the two-value overload, but the helper also reports a label count.
        /// </summary>
        public int GetStorageStatus(out int status, out int count, out int labelCount)
        {
            lock (DSComm.lockApi)
            {
                status = 0;
                count = 0;
                labelCount = 0;
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.logging[0].GetInternalLogInfo(out status, out count, out labelCount);
            }
        }

        /// <summary>
        /// labelNo must be 1 to 16777215, which is 2^24 − 1, or InvalidParameter is returned before
        /// the helper is called.
        /// </summary>
        public int GetStorageStatus(int labelNo, out int status, out int count)
        {
            lock (DSComm.lockApi)
            {
                status = 0;
                count = 0;
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (labelNo < LABELNO_MIN || LABELNO_MAX < labelNo)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.logging[0].GetInternalLogInfo(labelNo, out status, out count);
            }
        }

        public int StopStorage()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                // Stops internal logging without clearing stored data, so the GetStorageData
                // overloads can still read it.
                return this.logging[0].EndInternalLogging();
            }
        }

        public int GetStorageData(Out outNo, out int[] data)
        {
            lock (DSComm.lockApi)
            {
                data = new int[0];
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                // With no range given, 0 is passed as both start and count, along with the flag
                // false.
                return this.logging[0].GetInternalLogData((int)outNo, 0, 0, out data, false);
            }
        }

        /// <summary>
        /// startNo must be 0 to 1999999 and outputNum 1 to 2000000, each checked on its own. Their
        /// sum is not checked, so start 1999999 with count 2000000 passes this method.
        /// </summary>
        public int GetStorageData(Out outNo, int startNo, int outputNum, out int[] data)
        {
            lock (DSComm.lockApi)
            {
                data = new int[0];
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (startNo < STARTNO_MIN || STARTNO_MAX < startNo)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                if (outputNum < OUTPUTNUM_MIN || OUTPUTNUM_MAX < outputNum)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.logging[0].GetInternalLogData((int)outNo, startNo, outputNum, out data, false);
            }
        }

        /// <summary>
        /// The jagged-array overload takes no range; the helper fills one inner array per entry it
        /// returns.
        /// </summary>
        public int GetStorageData(Out outNo, out int[][] data)
        {
            lock (DSComm.lockApi)
            {
                data = new int[0][];
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.logging[0].GetInternalLogData((int)outNo, out data, false);
            }
        }

        /// <summary>
        /// Validates the label the same way as GetStorageStatus, and then passes 0 for start and
        /// count.
        /// </summary>
        public int GetStorageData(Out outNo, int labelNo, out int[] data)
        {
            lock (DSComm.lockApi)
            {
                data = new int[0];
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (labelNo < LABELNO_MIN || LABELNO_MAX < labelNo)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.logging[0].GetInternalLogData((int)outNo, labelNo, 0, 0, out data, false);
            }
        }

        /// <summary>
        /// Checks the label, the start and the count in that order; the first value out of range
        /// returns InvalidParameter.
        /// </summary>
        public int GetStorageData(Out outNo, int labelNo, int startNo, int outputNum, out int[] data)
        {
            lock (DSComm.lockApi)
            {
                data = new int[0];
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (labelNo < LABELNO_MIN || LABELNO_MAX < labelNo)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                if (startNo < STARTNO_MIN || STARTNO_MAX < startNo)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                if (outputNum < OUTPUTNUM_MIN || OUTPUTNUM_MAX < outputNum)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                return this.logging[0].GetInternalLogData((int)outNo, labelNo, startNo, outputNum, out data, false);
            }
        }

        /// <summary>
        /// Validates exactly four flags, thinning of 0 to 65535 and a save count of 0 to 128, then
        /// writes parameters 41058, 41056 and 41057 in that order. It stops at the first failed
        /// write, and earlier writes stay in effect. StartHighSpeedDataCommunication reads 41058
        /// and 41057 back from the sensor, so the values written here set the block size it
        /// expects.
        /// </summary>
        public int PreStartHighSpeedDataCommunication(bool[] logCtrlFlag, int thinningNum, int saveNum)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.systems[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                if (logCtrlFlag == null || logCtrlFlag.Length != 4 || thinningNum < 0 || 65535 < thinningNum
                 || saveNum < 0 || 128 < saveNum)
                {
                    return (int)ErrorInfo.InvalidParameter;
                }
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                int ret = 0;

                byte[] logCtrlFlagByte = new byte[logCtrlFlag.Length];
                for (int i = 0; i < logCtrlFlag.Length; i++)
                {
                    // The flags are stored in reverse order: logCtrlFlag[3] goes into byte 0. So
                    // {true, false, false, false} becomes {0, 0, 0, 1}.
                    if (logCtrlFlag[logCtrlFlag.Length - 1 - i])
                    {
                        logCtrlFlagByte[i] = 1;
                    }
                }
                ret = this.systems[0].SetSensorParameter(41058, logCtrlFlagByte);
                if (ret != 0)
                {
                    return ret;
                }
                // The casts are lossless because both values were range-checked above.
                ret = this.systems[0].SetSensorParameter(41056, (UInt16)thinningNum);
                if (ret != 0)
                {
                    return ret;
                }
                ret = this.systems[0].SetSensorParameter(41057, (UInt16)saveNum);
                if (ret != 0)
                {
                    return ret;
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads the flags and the save count back from the sensor, starts flow data with
        /// LoggingDataInnerDelegate as the receiver, and then stores the caller's callback. On any
        /// failure both counters go back to 0, and the callback is not stored.
        /// </summary>
        public int StartHighSpeedDataCommunication(LoggingDataDelegate method)
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.systems[0] == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);

                // Get the number of output system parameters.
                this.logOutNum = 0;
                Byte[] logCtrlflg = null;
                int ret = this.systems[0].GetSensorParameter(41058, out logCtrlflg);
                if (ret != 0)
                {
                    return ret;
                }

                // The number of outputs is the count of nonzero bytes; for example, {0, 0, 1, 1}
                // gives 2.
                foreach (byte val in logCtrlflg)
                {
                    if (val != 0)
                    {
                        this.logOutNum++;
                    }
                }

                // Read straight into the field that LoggingDataInnerDelegate uses to size each
                // block.
                ret = this.systems[0].GetSensorParameter(41057, out this.logSaveNum);
                if (ret != 0)
                {
                    this.logSaveNum = 0;
                    this.logOutNum = 0;
                    return ret;
                }

                // Start the high-speed data communication.
                ret = this.logging[0].BeginGetFlowData(LoggingDataInnerDelegate);
                if (ret != 0)
                {
                    this.logSaveNum = 0;
                    this.logOutNum = 0;
                    return ret;
                }
                // Assigned only after BeginGetFlowData succeeds. Any block that arrives before
                // this line is dropped by the null check in LoggingDataInnerDelegate.
                this.loggingDataDelegateMethod = method;

                return 0;
            }
        }

        /// <summary>
        /// Receives each streamed block. It does nothing if no callback is set or the block is
        /// null. The expected length is sizeof(FlowDataStruct) × logSaveNum × logOutNum; for
        /// example, 10 saves × 2 outputs gives 20 structs. A block of any other length is dropped
        /// without notice. Otherwise each struct is copied into a FlowData, and the list goes to
        /// the caller's callback.
        /// </summary>
        private unsafe void LoggingDataInnerDelegate(byte[] logData)
        {
            if (this.loggingDataDelegateMethod == null) { return; }
            if (logData == null) { return; }

            List<FlowData> flowDataList = null;
            int data_num = this.logSaveNum * this.logOutNum;

            int flowDataStructSize = sizeof(FlowDataStruct);

            if (logData.Length != flowDataStructSize * data_num)   // Byte array length of the high-speed report and the transfer date did not align with protocol case
            {
                return;
            }
            flowDataList = new List<FlowData>();
            int offset = 0;
            for (int i = 0; i < data_num; i++)
            {
                // Pins the element at the current offset and copies one struct out through the
                // pointer. The length check above keeps every slice inside the array.
                fixed (byte* p = &logData[offset])
                {
                    FlowDataStruct* flowDataStr = (FlowDataStruct*)p;
                    flowDataList.Add(new FlowData(*flowDataStr));
                }
                offset += flowDataStructSize;
            }
            this.loggingDataDelegateMethod(flowDataList);
        }

        /// <summary>
        /// Clears the callback and both counters whatever EndGetFlowData returns, and then passes
        /// on its code.
        /// </summary>
        public int StopHighSpeedDataCommunication()
        {
            lock (DSComm.lockApi)
            {
                if (this.commLog == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);
                int ret = this.logging[0].EndGetFlowData();
                this.loggingDataDelegateMethod = null;
                this.logSaveNum = 0;
                this.logOutNum = 0;
                return ret;
            }
        }

        /// <summary>
        /// Fetches one block without streaming. Each call reads parameters 41058 and 41057 fresh
        /// from the sensor instead of using the fields. A length mismatch returns
        /// DriverInternalFailure and leaves flowDataList null. If the expected count is 0 and the
        /// block is empty, an empty list is returned with 0.
        /// </summary>
        public unsafe int SingleHighSpeedDataCommunication(out List<FlowData> flowDataList)
        {
            lock (DSComm.lockApi)
            {
                flowDataList = null;
                if (this.commLog == null || this.systems[0] == null || this.logging[0] == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test
                this.commLog.OutputStringLog(System.Reflection.MethodBase.GetCurrentMethod().Name);

                Byte[] logData = null;
                int ret = this.logging[0].GetFlowData(out logData);
                if (ret != 0)
                {
                    return ret;
                }

                if (logData == null) { return (int)ErrorInfo.MethodExecFailed; } // for Unit Test

                int logOutNum = 0;

                byte[] logCtrlflg = null;
                ret = this.systems[0].GetSensorParameter(41058, out logCtrlflg);
                if (ret != 0)
                {
                    return ret;
                }

                foreach (byte val in logCtrlflg)
                {
                    if (val != 0)
                    {
                        logOutNum++;
                    }
                }

                UInt16 logSaveNum = 0;
                ret = this.systems[0].GetSensorParameter(41057, out logSaveNum);
                if (ret != 0)
                {
                    return ret;
                }
                // The local logOutNum and logSaveNum hide the fields, so an active stream's state
                // is not changed by this call.
                int data_num = logSaveNum * logOutNum;

                int flowDataStructSize = sizeof(FlowDataStruct);

                if (logData.Length != flowDataStructSize * data_num)   // Byte array length of the high-speed report and the transfer date did not align with protocol case
                {
                    return (int)ErrorInfo.DriverInternalFailure;
                }
                flowDataList = new List<FlowData>();
                int offset = 0;
                for (int i = 0; i < data_num; i++)
                {
                    fixed (byte* p = &logData[offset])
                    {
                        FlowDataStruct* flowDataStr = (FlowDataStruct*)p;
                        flowDataList.Add(new FlowData(*flowDataStr));
                    }
                    offset += flowDataStructSize;
                }
                return 0;
            }
        }


        /// <summary>
        /// Determines whether the connected hardware is one of the specified model series
        /// </summary>
        /// <param name="supportTypes">Supported model series</param>
        /// <returns>True if supported (or not yet known), otherwise false</returns>
        private bool IsSupported(string[] supportTypes)
        {
            // Returns true for a null or empty list, and also while HardwareType is empty, so
            // model-specific reads are not blocked before Open. Otherwise it needs a prefix match;
            // the default StartsWith used here is case-sensitive and culture-sensitive.
            if (supportTypes == null || supportTypes.Length == 0)
            {
                return true;
            }
            if (HardwareType == string.Empty)
            {
                return true;
            }
            foreach (string type in supportTypes)
            {
                if (HardwareType.StartsWith(type))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
