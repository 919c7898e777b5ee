using System;
using System.Collections.Concurrent;
using System.Threading;
using LogDebug;

namespace QueueScheduler
{
    /// <summary>
    /// Runs the queued workers one after another on its worker thread. A worker whose time runs out
    /// is told to StopWork.
    /// </summary>
    public class Scheduler
    {
        private class QueueItem
        {
            public QueueWorker Worker;
            public int TimeoutMs;
        }

        private BlockingCollection<QueueItem> _queue = new BlockingCollection<QueueItem>();

        public Scheduler()
        {
            Thread workerThread = new Thread(Run);
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        /// <summary>
        /// Queues a worker. Its DoWork gets timeoutMs milliseconds, counted from its start, before
        /// StopWork is called.
        /// </summary>
        public void Add(QueueWorker worker, int timeoutMs)
        {
            _queue.Add(new QueueItem() { Worker = worker, TimeoutMs = timeoutMs });
        }

        private void Run()
        {
            foreach (QueueItem item in _queue.GetConsumingEnumerable())
            {
                QueueWorker worker = item.Worker;
                using (Timer timeout = new Timer(state => worker.StopWork(), null, item.TimeoutMs, Timeout.Infinite))
                {
                    try
                    {
                        worker.DoWork();
                    }
                    catch (Exception ex)
                    {
                        Log.e("[Scheduler] Run(): DoWork failed.", ex);
                    }
                }
            }
        }
    }
}
