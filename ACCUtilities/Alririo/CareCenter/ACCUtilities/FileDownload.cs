/*
 * Manages BITS download jobs that share one display name, through SharpBits. InitFileDownload must
 * run first: it creates the BitsManager, subscribes to its completion and error events, loads the
 * current user's existing jobs with that display name, and starts a once-per-second progress
 * timer. CreateDownload adds jobs to the same list, and the GUID-taking methods find their job
 * there. Completion and error notices come from the manager while progress comes from the timer,
 * so the job list is read on a thread-pool thread while callers change it.
 */
using LogDebug;
using SharpBits.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace Alririo.CareCenter.ACCUtilities
{
    public class FileDownload
    {
        #region Object class

        /// <summary>
        /// A snapshot of one transferring job, built by JobProgressUpdate on each timer tick.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public string JodGUID { get; set; }

            public ulong TransferredBytes { get; set; }

            public ulong TotalBytes { get; set; }

            public List<FileProgressInfo> Files { get; set; }
        }

        public class FileProgressInfo
        {
            //檔案遠端位置
            public string RemoteName { get; set; }

            //檔案本地位置
            public string LocalName { get; set; }

            //下載/上傳位元數量
            public ulong TransferredBytes { get; set; }

            //檔案總數量
            public ulong TotalBytes { get; set; }

            //是否已下載完成
            public bool Completed { get; set; }
        }

        #endregion

        #region 物件事件與變數

        /// <summary>
        /// Null until InitFileDownload; CreateDownload and GetErrorInfo use it directly.
        /// </summary>
        private BitsManager _bitsManager;
        private Timer _progressTimer;
        public NotificationEventArgs NotificationEventArgs;
        public ErrorNotificationEventArgs ErrorNotificationEventArgs;

        public string _strDisplayName { get; set; }

        //下載檔案中事件
        public event EventHandler<NotificationEventArgs> OnJobTransferred;

        //下載檔案錯誤事件
        public event EventHandler<ErrorNotificationEventArgs> OnJobError;

        //Bits Downloading事件
        public event EventHandler<ProgressEventArgs> OnJobTransferring;

        //該類型所有下載物件
        public List<BitsJob> m_lDownloaJobs = new List<BitsJob>();

        #endregion

        #region 基本方法
        //初使化檔案下載物件(下載之前必須呼叫)
        public void InitFileDownload(string strDisplayName)
        {
            _strDisplayName = strDisplayName;
            // A second call replaces the timer of the first, which stops polling.
            if (_progressTimer != null)
            {
                _progressTimer.Dispose();
            }
            _bitsManager = new BitsManager();
            _bitsManager.OnJobTransferred += bitsManager_OnJobTransferred;
            _bitsManager.OnJobError += bitsManager_OnJobError;

            // Jobs left by earlier runs under the same display name are taken over, so they can be
            // resumed or cancelled by GUID.
            m_lDownloaJobs = _bitsManager.EnumJobs(JobOwner.CurrentUser).Values.ToList()
                .FindAll(bitsJob => bitsJob.DisplayName.Equals(_strDisplayName));

            _progressTimer = new Timer(JobProgressUpdate);
            // Progress polling starts right away and then runs every 1000 ms on a thread-pool
            // thread, until InitFileDownload is called again.
            _progressTimer.Change(0, 1000);
        }

        //Release all jobs
        public void Clear()
        {
            // Cancels every listed job, including ones taken over at initialisation. Once the list
            // is cleared, their GUIDs no longer resolve.
            foreach (BitsJob job in m_lDownloaJobs)
            {
                job.Cancel();
            }
            m_lDownloaJobs.Clear();
        }

        private void _bitsManager_OnJobModified(object sender, NotificationEventArgs e)
        {
            e.Job.EnumFiles();
            ulong bytesTransferred = e.Job.Progress.BytesTransferred;
        }
        #endregion

        #region Bits download job
        public void CreateDownload(List<string> lURLs, string strlocalFolderPath, out string strDowloadJodGUID)
        {
            // With no URLs or an empty folder path, no job is made and the GUID comes back null,
            // so callers must check it before calling Resume.
            if (lURLs.Count == 0 || strlocalFolderPath == string.Empty)
            {
                strDowloadJodGUID = null;
            }
            else
            {
                // BITS creates jobs suspended, so nothing transfers until Resume is called with
                // the returned GUID.
                BitsJob downloadJob = _bitsManager.CreateJob(_strDisplayName, JobType.Download);

                Collection<BitsFileInfo> bitsFileInfo = new Collection<BitsFileInfo>();

                foreach (string strtemp in lURLs)
                {
                    // Throws UriFormatException for a string that is not an absolute URI.
                    Uri uri = new Uri(strtemp);
                    // Each file goes into strlocalFolderPath under the last segment of its URL.
                    // For example, "C:\dl\x" with a URL ending in "/a.zip" gives
                    // "C:\dl\x\a.zip". Two URLs with the same file name therefore point at the
                    // same local file.
                    BitsFileInfo bitsFInfo = new BitsFileInfo(strtemp, Path.Combine(strlocalFolderPath,
                                                             Path.GetFileName(uri.LocalPath)).ToString());
                    bitsFileInfo.Add(bitsFInfo);
                }

                downloadJob.AddFiles(bitsFileInfo);
                // BITS takes both values in seconds. Retries come at least 1 second after a
                // transient error, and after 6 seconds without progress the job moves to the error
                // state.
                downloadJob.MinimumRetryDelay = 1;
                downloadJob.NoProgressTimeout = 6;
                downloadJob.Priority = JobPriority.Foreground;
                m_lDownloaJobs.Add(downloadJob);

                //下載作業GUID產生，用來做為檔案作業的記號
                strDowloadJodGUID = downloadJob.JobId.ToString();
            }
        }

        //作業下載(啟動作業)
        public void Resume(string strDowloadJodGUID)
        {
            // GetJob returns null for an unknown GUID, so this and the calls below throw
            // NullReferenceException. The GUID must come from CreateDownload or from a job loaded
            // at initialisation.
            GetJob(strDowloadJodGUID).Resume();
        }

        //暫停作業
        public void Stop(string strDowloadJodGUID)
        {
            GetJob(strDowloadJodGUID).Suspend();
        }

        //取消作業
        public void Cancel(string strDowloadJodGUID)
        {
            GetJob(strDowloadJodGUID).Cancel();
        }

        //取得作業已經下載多少位完成
        public ulong GetJobBytesTransferred(string strDowloadJodGUID)
        {
            return GetJob(strDowloadJodGUID).Progress.BytesTransferred;
        }

        //取得作業總共要下載多少bit
        public ulong GetJobBytesTotal(string strDowloadJodGUID)
        {
            return GetJob(strDowloadJodGUID).Progress.BytesTotal;
        }


        //透過GUID代號取得下載項目
        private BitsJob GetJob(string strDowloadJodGUID)
        {
            // Matches on Guid.ToString(), the lowercase hyphenated form without braces, so a GUID
            // written in braces or in upper case is not found.
            return m_lDownloaJobs.Find(bitsJob => bitsJob.JobId.ToString().Equals(strDowloadJodGUID));
        }

        #endregion

        #region 下載作業事件

        private void bitsManager_OnJobError(object sender, ErrorNotificationEventArgs e)
        {
            try
            {
                e.Job.Suspend();
                // The job was suspended, not cancelled, so it stays in BITS for Resume or
                // ResumeAllJob. This event and OnJobTransferred are invoked directly, so a
                // subscriber must be attached before jobs run; with none, the call throws and is
                // only logged.
                OnJobError(sender, e);
            }
            catch (Exception ex)
            {
                Log.e("ACCUtilities.FileDownload::bitsManager_OnJobError()", ex);
            }
        }

        private void bitsManager_OnJobTransferred(object sender, NotificationEventArgs e)
        {
            try
            {
                // BITS puts downloaded files at their local names only after Complete. The job
                // then leaves BITS but stays in m_lDownloaJobs.
                e.Job.Complete();
                OnJobTransferred(sender, e);
            }
            catch (Exception ex)
            {
                Log.e("ACCUtilities.FileDownload::bitsManager_OnJobTransferred()", ex);
            }
        }

        #endregion

        #region 檔案相關方法

        /// <summary>
        /// Replaces the job list from the given manager, filtered by the display name set in
        /// InitFileDownload.
        /// </summary>
        public void RefreshDownloadJobs(BitsManager bitsManager)
        {
            m_lDownloaJobs = bitsManager.EnumJobs(JobOwner.CurrentUser).Values.ToList()
                .FindAll(bitsJob => bitsJob.DisplayName.Equals(_strDisplayName));
        }

        public void RefreshJobFilesInfo(BitsJob bitsJob)
        {
            // Reloads the job's file list, so Files shows current per-file progress.
            bitsJob.EnumFiles();
        }

        public string GetErrorInfo(int iErrorCode)
        {
            return _bitsManager.GetErrorDescription(iErrorCode);
        }

        /// <summary>
        /// Refreshes first so the names come from BITS. Each entry is the path CreateDownload built
        /// from a URL's file name.
        /// </summary>
        public List<string> GetJobFilesLocalPath(string strDowloadJodGUID)
        {
            List<string> lstReturn = new List<string>();

            BitsJob bitsJob = GetJob(strDowloadJodGUID);
            RefreshJobFilesInfo(bitsJob);

            foreach (BitsFile bitsFile in bitsJob.Files)
            {
                lstReturn.Add(bitsFile.LocalName);
            }

            return lstReturn;
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread. Only jobs in the Transferring state produce
        /// an event, one per job per tick. An exception ends the current tick and is logged, and
        /// the next tick starts over.
        /// </summary>
        private void JobProgressUpdate(object sender)
        {
            try
            {
                ProgressEventArgs prg;
                foreach (BitsJob job in m_lDownloaJobs)
                {
                    if (job.State == JobState.Transferring)
                    {
                        prg = new ProgressEventArgs();
                        RefreshJobFilesInfo(job);

                        prg.JodGUID = job.JobId.ToString();
                        // Job totals cover all of the job's files; per-file figures come from the
                        // refreshed Files collection below.
                        prg.TotalBytes = job.Progress.BytesTotal;
                        prg.TransferredBytes = job.Progress.BytesTransferred;
                        List<FileProgressInfo> list = new List<FileProgressInfo>();

                        foreach (BitsFile file in job.Files)
                        {
                            FileProgressInfo prgf = new FileProgressInfo();
                            prgf.LocalName = file.LocalName;
                            prgf.RemoteName = file.RemoteName;
                            prgf.TotalBytes = file.Progress.BytesTotal;
                            prgf.TransferredBytes = file.Progress.BytesTransferred;
                            prgf.Completed = file.Progress.Completed;
                            list.Add(prgf);
                        }
                        prg.Files = list;
                        // Invoked without a null check, so with no subscriber each tick that has a
                        // transferring job ends in the logged exception.
                        OnJobTransferring(this, prg);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e("ACCUtilities.FileDownload::JobProgressUpdate()", ex);
            }
        }

        public void ResumeAllJob()
        {
            try
            {

                // Suspending first and then resuming asks BITS to retry at once, without waiting
                // for the retry delay. Completed and cancelled jobs, which stay in the list, are
                // skipped, as BITS refuses to suspend them.
                foreach (BitsJob job in m_lDownloaJobs)
                {
                    if (job.State != JobState.Acknowledged && job.State != JobState.Cancelled)
                    {
                        job.Suspend();
                        job.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e("ACCUtilities.FileDownload::ResumeAllJob()", ex);
            }
        }

        #endregion
    }
}
