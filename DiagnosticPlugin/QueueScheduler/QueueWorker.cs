namespace QueueScheduler
{
    /// <summary>
    /// 產品 class實作自此介面
    /// </summary>
    public interface QueueWorker
    {
        /// <summary>
        /// will be call when worketread start
        /// </summary>
        void DoWork();
        /// <summary>
        /// Called to stop work that DoWork started on the worker thread.
        /// </summary>
        void StopWork();
    }
}
