/*
 * Base for sensor models that owns a CommId and the Communication built on it, which needs the
 * CommId at construction; disposing the model disposes that Communication.
 */
using System;
using Omron.Evtarel.Modules.DisplacementSensorSDK.CommHelper;

namespace Omron.Evtarel.Modules.DisplacementSensorSDK.CommonFw
{
    /// <summary>
    /// 変位測定系センサモデルの基底クラス
    /// </summary>
    internal class SensorModel : IDisposable
    {
        /// <summary>通信IDクラス</summary>
        internal CommId commId;

        /// <summary>通信クラス</summary>
        internal Communication comm;

        private bool disposed;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal SensorModel()
        {
            this.commId = new CommId();
            this.comm = new Communication(commId);
        }

        /// <summary>
        /// dispose methods.
        /// </summary>        
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the Communication; the finalizer path just marks
            // the model disposed and leaves the Communication to its own finalizer.
            if (!disposed)
            {
                if (disposing)
                {
                    // managed resource release
                    if (this.comm != null)
                        this.comm.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SensorModel()
        {
            Dispose(false);
        }
    }
}
