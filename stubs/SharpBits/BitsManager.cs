// Stand-in for SharpBits.Base, the wrapper of the Windows Background Intelligent Transfer Service
// (BITS), which no package serves and which needs Windows. It keeps the members FileDownload
// calls and does the transfer itself over HTTP: the jobs live in this process only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace SharpBits.Base
{
    public enum JobOwner { CurrentUser, AllUsers }

    public enum JobType { Download }

    public enum JobPriority { Foreground, High, Normal, Low }

    public enum JobState { Queued, Connecting, Transferring, Suspended, Error, TransientError, Transferred, Acknowledged, Cancelled }

    public class NotificationEventArgs : EventArgs
    {
        public BitsJob Job { get; internal set; }
    }

    public class ErrorNotificationEventArgs : NotificationEventArgs
    {
        public Exception Error { get; internal set; }
    }

    public class BitsJobs : Dictionary<Guid, BitsJob>
    {
    }

    public class BitsManager
    {
        private static readonly BitsJobs _jobs = new BitsJobs();

        public event EventHandler<NotificationEventArgs> OnJobTransferred;

        public event EventHandler<ErrorNotificationEventArgs> OnJobError;

        public BitsJobs EnumJobs(JobOwner owner)
        {
            BitsJobs jobs = new BitsJobs();
            lock (_jobs)
            {
                foreach (KeyValuePair<Guid, BitsJob> job in _jobs)
                {
                    jobs.Add(job.Key, job.Value);
                }
            }
            return jobs;
        }

        /// <summary>A new job, suspended until Resume.</summary>
        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            BitsJob job = new BitsJob(this, displayName);
            lock (_jobs)
            {
                _jobs.Add(job.JobId, job);
            }
            return job;
        }

        public string GetErrorDescription(int errorCode)
        {
            // A fixed hex text made from the code, where SharpBits asks the BITS service for the
            // system's own description of the error.
            return "BITS error 0x" + errorCode.ToString("X8");
        }

        internal void Transferred(BitsJob job)
        {
            OnJobTransferred?.Invoke(this, new NotificationEventArgs { Job = job });
        }

        internal void Failed(BitsJob job, Exception error)
        {
            OnJobError?.Invoke(this, new ErrorNotificationEventArgs { Job = job, Error = error });
        }

        internal void Remove(BitsJob job)
        {
            lock (_jobs)
            {
                _jobs.Remove(job.JobId);
            }
        }
    }

    public class BitsFileInfo
    {
        public BitsFileInfo(string remoteName, string localName)
        {
            RemoteName = remoteName;
            LocalName = localName;
        }

        public string RemoteName { get; }

        public string LocalName { get; }
    }

    public class JobProgress
    {
        public ulong BytesTotal { get; internal set; }

        public ulong BytesTransferred { get; internal set; }
    }

    public class FileProgress : JobProgress
    {
        public bool Completed { get; internal set; }
    }

    public class BitsFile
    {
        internal BitsFile(BitsFileInfo info)
        {
            RemoteName = info.RemoteName;
            LocalName = info.LocalName;
        }

        public string RemoteName { get; }

        public string LocalName { get; }

        public FileProgress Progress { get; } = new FileProgress();
    }

    public class BitsJob
    {
        private readonly BitsManager _manager;
        private readonly List<BitsFile> _files = new List<BitsFile>();
        private Thread _worker;
        /// <summary>The number of the newest transfer; an older one stops at its next block.</summary>
        private int _run;

        internal BitsJob(BitsManager manager, string displayName)
        {
            _manager = manager;
            DisplayName = displayName;
            State = JobState.Suspended;
        }

        public Guid JobId { get; } = Guid.NewGuid();

        public string DisplayName { get; }

        public JobState State { get; private set; }

        public JobPriority Priority { get; set; }

        /// <summary>Seconds before a failed transfer is tried again.</summary>
        public uint MinimumRetryDelay { get; set; }

        /// <summary>Seconds without progress before a transfer fails.</summary>
        public uint NoProgressTimeout { get; set; }

        public JobProgress Progress
        {
            get
            {
                lock (_files)
                {
                    return new JobProgress
                    {
                        BytesTotal = (ulong)_files.Sum(f => (long)f.Progress.BytesTotal),
                        BytesTransferred = (ulong)_files.Sum(f => (long)f.Progress.BytesTransferred)
                    };
                }
            }
        }

        public IEnumerable<BitsFile> Files
        {
            get
            {
                lock (_files)
                {
                    return _files.ToList();
                }
            }
        }

        public void AddFiles(Collection<BitsFileInfo> files)
        {
            lock (_files)
            {
                _files.AddRange(files.Select(f => new BitsFile(f)));
            }
        }

        public void EnumFiles()
        {
        }

        /// <summary>Starts or goes on with the transfer on a worker thread.</summary>
        public void Resume()
        {
            if (State == JobState.Transferring || State == JobState.Transferred || State == JobState.Acknowledged || State == JobState.Cancelled)
            {
                return;
            }
            State = JobState.Transferring;
            // A suspended transfer may still be writing the file: the new one starts once it has
            // ended.
            Thread previous = _worker;
            int run = ++_run;
            _worker = new Thread(() =>
            {
                if (previous != null)
                {
                    previous.Join();
                }
                Transfer(run);
            }) { IsBackground = true };
            _worker.Start();
        }

        /// <summary>Stops after the block being written. A job that has left the queue can't be.</summary>
        public void Suspend()
        {
            if (State == JobState.Acknowledged || State == JobState.Cancelled)
            {
                throw new InvalidOperationException("The job is in a state that does not allow this.");
            }
            if (State == JobState.Transferring || State == JobState.Error)
            {
                State = JobState.Suspended;
            }
        }

        public void Cancel()
        {
            State = JobState.Cancelled;
            _manager.Remove(this);
        }

        /// <summary>Acknowledges a transferred job, which leaves the queue.</summary>
        public void Complete()
        {
            // BITS keeps downloaded data in temporary files until Complete renames them into
            // place; here Download has already written each file under its LocalName, so this only
            // sets the state and drops the job from the list.
            State = JobState.Acknowledged;
            _manager.Remove(this);
        }

        private bool Running(int run)
        {
            return State == JobState.Transferring && run == _run;
        }

        private void Transfer(int run)
        {
            try
            {
                foreach (BitsFile file in Files.Where(f => !f.Progress.Completed))
                {
                    Download(file, run);
                    if (!Running(run))
                    {
                        return;
                    }
                }
                State = JobState.Transferred;
                _manager.Transferred(this);
            }
            catch (Exception ex)
            {
                // Any failure ends in Error at once and stays there until Resume:
                // MinimumRetryDelay is never read, whereas BITS puts a transient failure in
                // TransientError and retries it after that delay.
                State = JobState.Error;
                _manager.Failed(this, ex);
            }
        }

        private void Download(BitsFile file, int run)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(file.RemoteName);
            if (NoProgressTimeout > 0)
            {
                request.Timeout = request.ReadWriteTimeout = (int)NoProgressTimeout * 1000;
            }
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = File.Create(file.LocalName))
            {
                file.Progress.BytesTotal = (ulong)Math.Max(response.ContentLength, 0);
                // Every run rewrites the file from its first byte and resets the count, where BITS
                // goes on from the bytes it already holds.
                file.Progress.BytesTransferred = 0;
                byte[] buffer = new byte[8192];
                int read;
                while (Running(run) && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    file.Progress.BytesTransferred += (ulong)read;
                }
                file.Progress.Completed = Running(run);
            }
        }
    }
}
