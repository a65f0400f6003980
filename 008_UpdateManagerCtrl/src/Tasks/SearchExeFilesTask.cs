/*
 * Reads version information for two files in the PG5 installation directory and stores each on its
 * own property. Each read is tried separately, so a failure is logged and leaves only that
 * property null while the other can still be set. Without an installation directory, the task
 * succeeds with both properties left null.
 */
using System;
using UpdateManager.Logging;
using System.IO;
using SharedLibrary.IO;
using ZALRIVO.Common.Threading;

namespace UpdateManagerCtrl.Tasks
{
    public class SearchExeFilesTask : AbstractTask
    {
        public FileInformation.Exe SpglibFileInfo { get; private set; }
        public FileInformation.Exe SfupFileInfo { get; private set; }
        private ILogger logger;

        public SearchExeFilesTask(ILogger logger)
        {
            this.logger = logger;
        }

        protected override bool ExecuteInternal(IWorkerManager workerManager)
        {
            if (DirectoryHelper.Pg5InstallationDirectory == null)
                return true;
            {
                try
                {
                    SpglibFileInfo = new FileInformation.Exe(DirectoryHelper.Pg5InstallationDirectory + "Spglib52.dll");
                }
                catch (Exception ex)
                {
                    logger.Exception(ex, "Exception while reading PG5 version.\r\n{0}Spglib52.dll",
                                     DirectoryHelper.Pg5InstallationDirectory.FullName);
                }

                try
                {
                    SfupFileInfo = new FileInformation.Exe(DirectoryHelper.Pg5InstallationDirectory + "Sfup52.exe");
                }
                catch (Exception ex)
                {
                    logger.Exception(ex, "Exception while reading Fupla version.\r\n{0}Sfup52.dll",
                                     DirectoryHelper.Pg5InstallationDirectory.FullName);
                }
                // Returns true whether or not either read succeeded.
                return true;
            }
        }
    }
}
