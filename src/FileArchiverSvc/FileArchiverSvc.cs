/*
 * Runs a Windows service that, on each timer tick, archives every configured item in parallel on
 * the thread pool. OnStart wires the timer, each tick calls Archive under a lock so runs never
 * overlap, Archive queues ThreadPoolCallback once per item and waits for them, and failures go to
 * the Application event log.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Timers;
using System.Threading;
using System.Configuration;
using System.Diagnostics;
using FileArchiverLib;

namespace FileArchiverSvc
{
    public class FileArchiverSvc : ServiceBase
    {
        private System.ComponentModel.IContainer components;

        private System.Timers.Timer _fileServiceTimer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "FileArchiver";
        }

        /// <summary>
        /// Registers the event source under the Application log the first time it is missing, then
        /// writes the message as an error entry.
        /// </summary>
        private void LogError(string error)
        {
            string source = "File Archiver";
            string log = "Application";
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, log);
            }
            EventLog.WriteEntry(source, error, EventLogEntryType.Error);
        }

        public FileArchiverSvc()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Read the config setting so we can get an error on start instead of later on.
            ArchiveConfig archiveConfig =
                ArchiveConfig.LoadFromAppConfig();

            // The timer is created once, so a restart after OnStop reuses it; 10000 ms remains the
            // interval if the configured value below cannot be applied.
            if (_fileServiceTimer == null)
            {
                _fileServiceTimer = new System.Timers.Timer(10000);
            }

            try
            {
                // The handler is attached before the interval is read, so it stays attached even
                // when that fails; a missing ServiceTimerInterval converts to 0, which the
                // Interval setter rejects, and that exception is logged below.
                _fileServiceTimer.Elapsed +=
                    new ElapsedEventHandler(FileArchiveTimer_Tick);
                _fileServiceTimer.Interval =
                    Convert.ToInt32(ConfigurationManager.AppSettings["ServiceTimerInterval"]);
            }
            catch (Exception ex)
            {
                LogError(
                    string.Format("Exception while starting service: {0}", ex.Message));
            }

            // This sits outside the try, so ticking starts even after a configuration error.
            _fileServiceTimer.Enabled = true;
        }

        protected override void OnStop()
        {
            _fileServiceTimer.Enabled = false;
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler added in OnStart.
            _fileServiceTimer.Elapsed -=
                new ElapsedEventHandler(FileArchiveTimer_Tick);
        }

        private void FileArchiveTimer_Tick(object source, ElapsedEventArgs e)
        {
            // Skip the tick while the last run is still going
            if (!Monitor.TryEnter(_fileServiceTimer))
                return;
            // Elapsed fires on pool threads and can fire again while Archive is still running; the
            // timer object serves as the lock, and finally releases it even if Archive throws.
            try
            {
                Archive();
            }
            finally
            {
                Monitor.Exit(_fileServiceTimer);
            }
        }

        /// <summary>
        /// Reloads the configuration on every run; with three items it makes three unsignalled
        /// events, queues three callbacks, then blocks until all are set or 3,600,000 ms (one hour)
        /// pass, without checking which happened.
        /// </summary>
        public void Archive()
        {
            ArchiveConfig archiveConfig = ArchiveConfig.LoadFromAppConfig();
            ManualResetEvent[] resetEvents =
                new ManualResetEvent[archiveConfig.ArchiveConfigItems.Count];

            int index = 0;
            foreach (ArchiveConfigItem archiveConfigItem
                in archiveConfig.ArchiveConfigItems)
            {
                ConfigThreadContext configThreadContext =
                    new ConfigThreadContext();

                resetEvents[index] = new ManualResetEvent(false);
                configThreadContext.ResetEvent = resetEvents[index];
                configThreadContext.ArchiveConfigItem = archiveConfigItem;
                index++;

                ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPoolCallback),
                    configThreadContext);

            }
            WaitHandle.WaitAll(resetEvents, 60 * 60 * 1000);
        }

        /// <summary>
        /// Every exception is caught, so a failing item is logged without stopping the others, and
        /// finally always sets the event so Archive's wait can finish.
        /// </summary>
        public void ThreadPoolCallback(Object threadContext)
        {
            ConfigThreadContext configThreadContext =
                (ConfigThreadContext)threadContext;

            try
            {
                FileArchiver fileArchiver = new FileArchiver();

                SourceProperties sourceProperties =
                    configThreadContext.ArchiveConfigItem.GetSourceProperties();

                DestinationProperties destProperties =
                    configThreadContext.ArchiveConfigItem.GetDestinationProperties();

                fileArchiver.Archive(sourceProperties, destProperties);
            }
            catch (Exception ex)
            {
                LogError(
                    string.Format("Exception in Archive processing: {0}", ex.Message));
            }
            finally
            {
                configThreadContext.ResetEvent.Set();
            }
        }
    }

    /// <summary>
    /// Carries the event and item as the single state object QueueUserWorkItem hands to the
    /// callback.
    /// </summary>
    public class ConfigThreadContext
    {
        public ManualResetEvent ResetEvent { get; set; }

        public ArchiveConfigItem ArchiveConfigItem { get; set; }
    }
}
