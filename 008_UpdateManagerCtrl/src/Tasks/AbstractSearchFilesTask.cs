/*
 * Walks a directory tree, lists every file it can reach, then passes each one to the subclass's
 * LoadFileInfo and keeps the objects it accepts. ExecuteInternal first collects all paths through
 * the recursive CollectFiles, then loads them while reporting progress from 0 to 1. The task State
 * is checked between steps, so a cancel stops either phase early.
 */
using System.Collections.Generic;
using System.IO;
using ZALRIVO.Common.Threading;
using Ionic.Zip;
using UpdateManager.Logging;

namespace UpdateManagerCtrl.Tasks
{
    public abstract class AbstractSearchFilesTask<TFileInfo> : AbstractTask where TFileInfo : class
    {
        /// <summary>
        /// Filled only by ExecuteInternal, in collection order; rejected files leave no entry.
        /// </summary>
        readonly List<TFileInfo> fileInfos = new List<TFileInfo>();
        readonly string directoryPath;
        protected ILogger Logger { get; private set; }

        protected AbstractSearchFilesTask(string directoryPath, ILogger logger)
        {
            Logger = logger;
            this.directoryPath = directoryPath;
            this.fileInfos = new List<TFileInfo>();
        }

        /// <summary>
        /// Yields from the live list rather than a copy, so results are complete only once
        /// ExecuteInternal has returned.
        /// </summary>
        public IEnumerable<TFileInfo> EnumerateFileInfos()
        {
            foreach (var fileInfo in this.fileInfos)
            {
                yield return fileInfo;
            }
        }

        /// <summary>
        /// Adds a directory's own files before descending into its subdirectories, depth first. An
        /// exception caught here ends only this directory's listing: files already added stay, and
        /// the parent's loop moves on to the next sibling.
        /// </summary>
        void CollectFiles(DirectoryInfo directoryInfo, List<FileInfo> files)
        {
            try
            {
                foreach (var file in directoryInfo.EnumerateFiles())
                {
                    files.Add(file);
                    // Checking abort after each file lets a large tree stop quickly; the caller
                    // then sees Canceled and returns.
                    if (State == TaskState.Canceled)
                        return;
                }
                foreach (var directory in directoryInfo.EnumerateDirectories())
                {
                    CollectFiles(directory, files);
                    // Passes a cancel seen in a deeper call upward so every level of the recursion
                    // unwinds.
                    if (State == TaskState.Canceled)
                        return;
                }
            }
            catch (DirectoryNotFoundException)
            {
                // Now, we assume the directory is moved/delete/or the external drive is disconnected
                ZALRIVO.Common.Logging.Logger.Error("Directory '{0}' not found", directoryInfo.FullName);
            }
            catch (System.Security.SecurityException sec)
            {
                ZALRIVO.Common.Logging.Logger.Error("Security exception while accessing '{0}'. {1}", directoryInfo.FullName, sec.Message); 
            }
            catch (System.UnauthorizedAccessException uae)
            {
                ZALRIVO.Common.Logging.Logger.Error("Access denied while accessing '{0}'. {1}", directoryInfo.FullName, uae.Message);
            }
        }

        protected override bool ExecuteInternal(IWorkerManager workerManager)
        {
            var directoryInfo = new DirectoryInfo(this.directoryPath);
            var filesToCheck = new List<FileInfo>();
            CollectFiles(directoryInfo, filesToCheck);
            // A cancel during collection returns before any progress is reported, leaving the
            // result list empty.
            if (State == TaskState.Canceled)
                return true;

            int totalFiles = filesToCheck.Count;
            ReportProgress(0);

            uint currentProgress = 0;
            
            foreach (var file in filesToCheck)
            {
                TFileInfo fileInfo;
                if (LoadFileInfo(file, out fileInfo))
                {
                    fileInfos.Add(fileInfo);
                }

                currentProgress += 1;
                // With 4 files, progress goes 0.25, 0.5, 0.75, 1. An empty tree skips the loop, so
                // no division by zero occurs.
                float percentage = currentProgress / (float)totalFiles;
                ReportProgress(percentage);
                if (State == TaskState.Canceled)
                    break;
            }
            // Reported even when a cancel breaks the loop.
            ReportProgress(1);
            return true;
        }

        protected abstract bool LoadFileInfo(FileInfo file, out TFileInfo fileInfo);
    }
}
