/*
 * Base class for background workers. A subclass supplies Worker and DoDispose, and calls TaskStart
 * to run Worker on its own task. Dispose cancels mCancelToken before DoDispose, so a running
 * Worker can learn of the stop only through that token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DataTransfer
{
    /// <summary>
    /// Worker() をバックグラウンドのタスクで動かす基底クラス。
    /// </summary>
    public abstract class TaskWorker : IDisposable
    {
        protected readonly string mTag;
        /// <summary>
        /// Created once with the object and cancelled by Dispose, so after Dispose this token stays
        /// cancelled.
        /// </summary>
        protected CancellationTokenSource mCancelToken = new CancellationTokenSource();

        protected TaskWorker(string tag)
        {
            mTag = tag;
        }

        /// <summary>
        /// Worker() は待ちを含む長い処理なので、スレッドプールではなく専用のスレッドで動かす。
        /// </summary>
        protected void TaskStart()
        {
            Task.Factory.StartNew(Worker, TaskCreationOptions.LongRunning);
        }

        protected abstract void Worker();

        protected abstract void DoDispose();

        /// <summary>
        /// 停止を要求して資源を解放する。Worker の終了は待たない。
        /// </summary>
        public void Dispose()
        {
            mCancelToken.Cancel();
            DoDispose();
        }
    }
}
