/*
 * Drives a storage installation as an event-driven state machine. Install queues an InstallEvent
 * whose task completes with the StorageStatus when the machine reaches Ready, or faults when it
 * reaches Failed or Final. From Initial the machine reads storage status, opens the backup file
 * when a media URL is known, and then runs Assessment, which chooses restore, create, backup or
 * proceed by queuing an event. Create, backup and restore each lead back to StorageInquiry, so
 * status is read again and Assessment runs again, with _assesscounter limiting the number of
 * passes. Once prepared, the content container is registered and, if EnableContentChecking is set,
 * content is checked before Ready; errors from the steps are queued as ErrorEvent and move the
 * machine to Failed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Common;
using Common.Stateful;

using DRATAVEL.Converters;
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Exceptions;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Replication;
using DRATAVEL.Security;

namespace DRATAVEL.Network
{
    internal class CUBE4725StorageInstaller : StatefulObject
    {
        /// <summary>
        /// Backup file opened in BackupInquiry; it stays null when no backup media URL is known,
        /// which makes IsBackupAvailable false.
        /// </summary>
        protected IStorageBackupFile BUP { get; private set; }

        public const string DefaultBackupLabel = "$default";
        protected string BackupMediaURLParameter => FCC.Dispatcher.Configuration.ActiveBackupMediaURL;
        /// <summary>
        /// The configured URL takes precedence; when none is configured, the media URI recorded in
        /// the database backup status is used, so a registered backup is still opened without
        /// configuration.
        /// </summary>
        protected string BackupMediaURL => BackupMediaURLParameter ?? BackupStatus.MediaURI;

        protected bool CanCreate => true;

        /// <summary>
        /// Install callers parked here until Ready completes them with Status, or Failed or Final
        /// completes them with an exception.
        /// </summary>
        readonly WaitableEventQueue<InstallEvent> _installwaiters;
        protected IFunctionCallContext FCC { get; }

        protected StorageStatus Status { get; private set; }
        protected BackupStatus BackupStatus { get; private set; }
        protected bool EnableContentChecking { get; set; }

        /// <summary>
        /// Storage exists once the database reports a storage key; StorageCreate and
        /// RestoreFromFile are the paths here that assign one.
        /// </summary>
        protected bool IsStorageReady => Status.StorageKey != null;
        protected bool IsBackupAvailable => BUP?.IsAvailable ?? false;

        protected bool IsBackupRegistered => BackupStatus.Disposition != BackupDisposition.None;
        protected bool IsBackupConfigured => !string.IsNullOrEmpty(BackupMediaURLParameter);
        /// <summary>
        /// Counts Assessment passes across the whole run and is never reset, so create, backup and
        /// restore loops all draw on the same budget.
        /// </summary>
        private int _assesscounter;

        public CUBE4725StorageInstaller(IFunctionCallContext fcc)
        {
            FCC = fcc;
            Status = new StorageStatus();
            BackupStatus = new BackupStatus();

            EnableContentChecking = true;

            _installwaiters = new WaitableEventQueue<InstallEvent>();

            // One handler per event type; each checks the current state and reports the event as
            // unhandled when it arrives in a state that does not accept it.
            AddHandler<InstallEvent>(ProcessInstall);
            AddHandler<PreparedEvent>(ProcessPrepared);
            AddHandler<CreateNewEvent>(ProcessCreateNew);
            AddHandler<StorageStatusEvent>(ProcessStorageStatus);
            AddHandler<StoragePersonalizedEvent>(ProcessStoragePersonalized);
            AddHandler<BackupFileEvent>(ProcessBackupFile);
            AddHandler<RestoreEvent>(ProcessRestore);
            AddHandler<BackupEvent>(ProcessBackup);
            AddHandler<AssessEvent>(ProcessAssess);
            AddHandler<ErrorEvent>(ProcessError);
        }

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(CUBE4725StorageInstallerVerboseTraceFlag));
        protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(CUBE4725StorageInstallerEventsTraceFlag));
        protected bool ShowWarnings => Verbose || ClassTrace.IsTraceEnabled(typeof(DRATAVELWarningsTraceFlag));
        protected bool ShowSummary => Verbose || ClassTrace.IsTraceEnabled(typeof(CUBE4725StorageInstallerSummaryTraceFlag));

        protected void Check(bool condition, string message)
        {
            if (!condition)
                throw new ApplicationException(message);
        }

        public Task<StorageStatus> Install()
        {
            return QueueEvent(new InstallEvent()).Task;
        }

        /// <summary>
        /// Entering a state starts that state's work; the work methods report back by queuing
        /// events rather than changing state themselves.
        /// </summary>
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            switch (snew)
            {
                case StorageInquiry storageinquiry:
                    StorageStatusRead();
                    break;
                case StorageSetup storagesetup:
                    StorageCreate();
                    break;
                case BackupInquiry backupinquiry:
                    BackupFileAcquire();
                    break;
                case BackupRunning backuprunning:
                    BackupToFile();
                    break;
                case RestoreRunning restorerunning:
                    RestoreFromFile();
                    break;
                case ContentSetup contentsetup:
                    ContentContainerSetup();
                    break;
                case ContentChecking contentchecking:
                    CheckContent();
                    break;
                case Ready ready:
                    OnEnterReady();
                    break;
                case Failed failed:
                    // Failed and Final release every parked Install caller with an exception, so
                    // no caller keeps waiting once the machine stops.
                    _installwaiters.Complete(failed.Error);
                    break;
                case Final final:
                    _installwaiters.Complete(new ObjectDisposedException(nameof(CUBE4725StorageInstaller)));
                    break;
            }
        }

        private void CompletePrepare(Task task)
        {
            QueueEvent(new AssessEvent());
        }

        private void OnEnterReady()
        {
            if (ShowSummary)
                Log.Create(LogSeverity.Verbose).WithHeader($"{"M4727-05"}: CUBE storage READY with storage-key {Status.StorageKey.To20String()}.").Submit();

            // Sets each parked InstallEvent's result to the current Status and completes it
            // without error.
            _installwaiters.Complete(null, e => e.Result = Status);
        }

        private void ProcessInstall(InstallEvent e)
        {
            bool queued = false;
            Exception faulted = null;

            // Only the first Install starts the machine; later calls observe or join the run
            // already in progress.
            if (base.State is Initial)
            {
                SetState(new StorageInquiry());
            }

            // A finished run answers at once: Ready with Status, Failed with its stored error.
            if (base.State is Ready)
            {
                e.Result = Status;
            }
            else
            if (base.State is Failed)
            {
                if (base.State is Failed failed)
                {
                    faulted = failed.Error;
                }
            }
            else
            {
                queued = _installwaiters.Enqueue(e);
            }

            // Not parked means either a terminal answer above or an Enqueue that returned false;
            // the event is completed now, with the Failed error or with null.
            if (!queued)
                e.Complete(faulted);
        }

        private void ProcessStorageStatus(StorageStatusEvent e)
        {
            if (base.State is StorageInquiry)
            {
                // Backup status is null when no storage key exists yet, in which case the previous
                // BackupStatus is kept.
                Status = e.StorageStatus;
                BackupStatus = e.BackupStatus ?? BackupStatus;

                // Without a media URL there is no file to open, so Assessment runs straight from
                // StorageInquiry with BUP unset.
                if (BackupMediaURL == null)
                {
                    QueueEvent(new AssessEvent());
                }
                else
                {
                    SetState(new BackupInquiry());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessStoragePersonalized(StoragePersonalizedEvent e)
        {
            if (base.State is StorageSetup)
            {
                // After a new key is written, status is read again so Status picks up the key and
                // the next Assessment sees IsStorageReady.
                SetState(new StorageInquiry());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessBackupFile(BackupFileEvent e)
        {
            if (base.State is BackupInquiry)
            {
                BUP = e.BUP;

                QueueEvent(new AssessEvent());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessAssess(AssessEvent e)
        {
            // StorageInquiry and BackupInquiry both derive from Preparing, so Assessment runs from
            // either of them.
            if (base.State is Preparing)
            {
                Assessment();
            }
            else
            if (base.State is BackupRunning)
            {
                // After a backup or restore finishes, the whole inquiry is repeated so the next
                // Assessment works from fresh database status and a reopened backup file.
                SetState(new StorageInquiry());
            }
            else
            if (base.State is RestoreRunning)
            {
                SetState(new StorageInquiry());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessBackup(BackupEvent e)
        {
            // Backup, restore and create are accepted only while preparing; Assessment and
            // BackupCheck are what queue them.
            if (base.State is Preparing)
            {
                SetState(new BackupRunning());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessRestore(RestoreEvent e)
        {
            if (base.State is Preparing)
            {
                SetState(new RestoreRunning());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessPrepared(PreparedEvent e)
        {
            // Prepared walks the tail of the chain: Preparing to ContentSetup, ContentSetup to
            // ContentChecking (or to Ready when checking is disabled), and ContentChecking to
            // Ready.
            if (base.State is Preparing)
            {
                SetState(new ContentSetup());
            }
            else
            if (base.State is ContentSetup)
            {
                if (EnableContentChecking)
                {
                    SetState(new ContentChecking());
                }
                else
                {
                    SetState(new Ready());
                }
            }
            else
            if (base.State is ContentChecking)
            {
                SetState(new Ready());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessCreateNew(CreateNewEvent e)
        {
            if (base.State is Preparing)
            {
                SetState(new StorageSetup());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessError(ErrorEvent e)
        {
            // The first error wins; an error arriving after Failed or Final is only reported, so
            // the stored Failed error is not replaced.
            if (!(base.State is Failed) && !(base.State is Final))
            {
                SetState(new Failed(e.Error));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void StorageStatusRead()
        {
            try
            {
                // Expects the status request to yield a single StorageStatus item, taken through
                // TheOneAndOnly.
                var status = FCC.DA.Status(new StatusRequest()). Items.OfType<StorageStatus>().TheOneAndOnly();
                // The default-label backup inquiry is made only when a storage key exists; with no
                // storage the backup status is null.
                var bstatus = status.StorageKey != null ? FCC.DA.BackupInquiry(null, DefaultBackupLabel) : null;

                Trace(Verbose, $"M4725-03: CUBE storage STATUS from database:"
                    , new { status, bstatus }.ToDebugString());

                QueueEvent(new StorageStatusEvent(status, bstatus));
            }
            catch (Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }

        private void StorageCreate()
        {
            try
            {
                DateTime ts = UniqueTimeSource.GetUniqueTime();
                // Combines the machine name with a unique timestamp encoded in base 36; the
                // ToSHA256 result of that string becomes the storage key, and the same timestamp
                // is used for the configuration request.
                string skey = Environment.MachineName + ":" + ts.EncodeBase36();

                StorageIdentifierSet(skey.ToSHA256(), ts);

                QueueEvent(new StoragePersonalizedEvent());
            }
            catch (Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }

        private void StorageIdentifierSet(byte[] storagekey, DateTime? ts = null, bool frombackup = false)
        {
            // A Replace configuration request carrying the key as Argument2Key; when no timestamp
            // is passed, as on the restore path, a fresh unique time is used.
            var request = new ConfigurationRequest()
            {
                Timestamp = ts ?? UniqueTimeSource.GetUniqueTime(),
                Action = ConfigurationAction.Replace,
                Argument2Key = storagekey,
            };
            var response = FCC.DA.ConfigurationControl(request);

            Trace(Verbose, $"M4366-05: CUBE storage identifier {storagekey.To20String()} assigned" + (frombackup ? " from backup" : " new") + ":"
                , response.ToDebugString());
        }

        private void StorageCreateComplete(Task task)
        {
            Exception x = task.Exception;

            if (x != null)
            {
                QueueEvent(new ErrorEvent(x));
            }
            else
            {
                QueueEvent(new AssessEvent());
            }
        }

        private async void BackupFileAcquire()
        {
            CUBE4711BackupFile bup;

            try
            {
                // Any failure while opening or tracing is caught below and routed to ErrorEvent.
                bup = await BackupFileManager.OpenFile(BackupMediaURL, FCC.LSR);

                Trace(Verbose, $"R4724-01: CUBE storage BACKUP using file [{bup}]."
                    , new { bup.FileName, RTS = bup.LastRTS.ToString("O"), bup.IsAvailable }.ToDebugString());

                QueueEvent(new BackupFileEvent(bup));
            }
            catch (Exception x)
            {
                // After PruneToSignificant, exceptions whose type namespace does not start with
                // CUBE are wrapped in a CubeStorageException carrying code E4737-12.
                x = x.PruneToSignificant();

                if (!x.GetType().Namespace.StartsWith("CUBE"))
                {
                    x = new CubeStorageException("E4737-12: CUBE storage BACKUP error.", x);
                }
                
                Warning(true, $"E4737-12: CUBE storage BACKUP acquisition failed:", BackupMediaURL, x);
                QueueEvent(new ErrorEvent(x));
            }
        }

        private bool BackupCheck()
        {
            bool rc = true;

            // The backup header's storage key must equal the local one; otherwise the run fails
            // with a configuration error.
            if (Status.StorageKey.CompareS(BUP?.Header?.StorageKey) != 0)
            {
                throw new CubeConfigurationException("E4724-05: CUBE backup storage-key mismatch");
            }

            // The newer side wins. With backup 10:00 and catalog 10:05 a BackupEvent is queued;
            // with backup 10:05 and catalog 10:00 a RestoreEvent is queued; with equal values both
            // are left as they are.
            DateTime rtstamp = BUP.LastRTS.NormalizeTimestamp();
            DateTime modified = FCC.DA.ReplicationStatus().LastModified.NormalizeTimestamp();

            // Both at default means neither side has been written yet, which counts as up to date
            // and returns true.
            if (rtstamp == default && modified == default)
            {
                Trace(Verbose, $"M5134-05: CUBE storage is currently empty.");
            }
            else
            if (rtstamp < modified)
            {
                Warning(true, $"W4725-09: CUBE storage BACKUP is NOT up-to-date:"
                    , new { BackupRTS = rtstamp, CatalogRTS = modified }.ToDebugString());

                QueueEvent(new BackupEvent());
                rc = false;
            }
            else
            if (modified < rtstamp)
            {
                Warning(true, $"W4726-17: CUBE storage catalog is NOT up-to-date:"
                    , new { BackupRTS = rtstamp, CatalogRTS = modified }.ToDebugString());

                QueueEvent(new RestoreEvent());
                rc = false;
            }
            else
            {
                Trace(Verbose, $"M4725-08: CUBE storage BACKUP is up-to-date.");
            }

            // True lets Assessment proceed with PreparedEvent; false means BackupCheck has already
            // queued a BackupEvent or RestoreEvent.
            return rc;
        }

        private void BackupRegistrationCheck()
        {
            if (IsBackupConfigured)
            {
                if (IsBackupRegistered)
                {
                    if (BackupMediaURLParameter != BackupMediaURL)
                    {
                        throw new CubeConfigurationException("E4726-01: backup media mismatch.");
                    }
                }

                // A configured backup whose registered disposition is not Enabled only warns;
                // Assessment then calls BackupRegistrationUpdate, which registers it as Enabled.
                if (BackupStatus.Disposition != BackupDisposition.Enabled)
                {
                    Warning(true, $"W5133-04: backup status disposition {BackupStatus.Disposition.ToString().ToLower()}.");
                }
            }
            else
            {
                // Registered without configuration only warns; BackupMediaURL still falls back to
                // the registered URI.
                if (IsBackupRegistered)
                {
                    Warning(true, $"W4726-02: backup registered, but not configured.");
                }
            }
        }

        /// <summary>
        /// Registers BackupMediaURL under the default label with Enabled disposition, which later
        /// StorageStatusRead calls read back as BackupStatus.
        /// </summary>
        private void BackupRegistrationUpdate()
        {
            var request = new BackupParameters()
            {
                MediaURI = BackupMediaURL,
                BackupLabel = DefaultBackupLabel,
                Disposition = BackupDisposition.Enabled
            };

            var response = FCC.DA.BackupSetup(request);

            Trace(Verbose, "M4726-13: CUBE storage BACKUP register default:"
                , request.ToDebugString(), response.ToDebugString());
        }

        private async void BackupToFile()
        {
            // Times the whole backup for the success log.
            var watch = Stopwatch.StartNew();

            try
            {
                // The backup writes into the file opened earlier as BUP; completion queues
                // AssessEvent, which in BackupRunning restarts the inquiry.
                await BackupOperations.Backup(FCC.Dispatcher.GetConnection, BUP);

                Log.Success("M4726-14: CUBE storage BACKUP completed in " + watch.Elapsed.TotalSeconds.ToString("0.000") + "s.");
                QueueEvent(new AssessEvent());
            }
            catch (Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }

        private async void RestoreFromFile()
        {
            try
            {
                // With no local storage the key is taken from the backup header before the
                // restore, so the restored storage carries the backup's identity and a later
                // BackupCheck finds matching keys.
                if (Status.StorageKey == null)
                {
                    StorageIdentifierSet(BUP.Header.StorageKey
                        , frombackup: true);
                }

                await BackupOperations.Restore(FCC.Dispatcher.GetConnection, BUP, FCC.Dispatcher.Server.CCM);
                // Registering the backup after the restore lets the next StorageStatusRead find
                // its BackupStatus.
                BackupRegistrationUpdate();

                Log.Success("M4726-14: CUBE storage RESTORE completed.");
                QueueEvent(new AssessEvent());
            }
            catch(Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }

        private void ContentContainerSetup()
        {
            try
            {
                // The LSR physical location is registered as a content container, then
                // PreparedEvent moves ContentSetup on.
                string containeruri = FCC.LSR.PhysicalLocation;

                var response = FCC.DA.ContentContainerRegister(containeruri);

                if (Verbose)
                {
                    Log.Create(LogSeverity.Success).WithHeader($"M4729-15: CUBE storage CONTAINER using {containeruri.Quote()}:")
                        .WithFormattedData(response)
                        .Submit();
                }

                QueueEvent(new PreparedEvent());
            }
            catch (Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }

        private void CheckContent()
        {
            // The tracker collects containers first, then content listings, and its Summary
            // reports NumberOfMissingStreams.
            var tracker = new CUBE4729ContentTracker();

            try
            {
                ReadContainers(tracker);
                ReadContents(tracker);

                var summary = tracker.Summary;

                // Logs only when verbose or when streams are missing, at warning severity in the
                // latter case; missing streams do not stop the run, since PreparedEvent is queued
                // either way.
                if (Verbose || 0 < summary.NumberOfMissingStreams)
                {
                    Log.Create(0 < summary.NumberOfMissingStreams ? LogSeverity.Warning : LogSeverity.Success).WithHeader($"R4728-08: CUBE storage CONTENT check was missing {summary.NumberOfMissingStreams} stream(s):")
                        .WithFormattedData(new { StorageContainer = FCC.LSR?.PhysicalLocation })
                        .WithFormattedData(tracker.Containers)
                        .WithFormattedData(tracker.Summary)
                        .Submit();
                }

                QueueEvent(new PreparedEvent());
            }
            catch (Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }

        private void ReadContainers(CUBE4729ContentTracker tracker)
        {
            ContentContainerCollection response = FCC.DA.ContentContainers();

            // A container that fails to be added only warns, so one unreachable container does not
            // fail the whole check.
            foreach (var container in response.Containers)
            {
                try
                {
                    Trace(Verbose, $"M4729-16: CUBE storage CONTENT enumerate container {container.ContainerURI.Quote()} ...");
                    tracker.AddContainer(container);
                }
                catch (Exception x)
                {
                    Warning(true, $"W4826-01: CUBE storage CONTENT container {container.ContainerURI.Quote()} unavailable: {x.Message}", x);
                }
            }
        }

        private void ReadContents(CUBE4729ContentTracker tracker)
        {
            ContentStatusCollection response;
            // Pages of up to 100 entries start at cursor 0 and continue from each page's LastKey;
            // the loop ends after the first empty page, which is still handed to the tracker.
            int cursor = 0;
            
            do
            {
                response = FCC.DA.ContentListing(cursor, 100);
                cursor = response.LastKey;

                tracker.AddContents(response);
            }
            while (response.Contents.Any());
        }

        private void Assessment()
        {
            if (Verbose)
            {
                // The flags show S for storage ready, b for configured, r for registered and B for
                // available backup, and a blank when not.
                Log.Create(LogSeverity.Verbose).WithHeader($"M4726-03: CUBE storage ASSESSMENT ({_assesscounter}) in state [{(base.State)}] ({(IsStorageReady ? "S" : " ")}{(IsBackupConfigured ? "b" : " ")}{(IsBackupRegistered ? "r" : " ")}{(IsBackupAvailable ? "B" : " ")}) ...")
                    .WithFormattedData(Status)
                    .WithFormattedData(BackupStatus)
                    .WithFormattedData(new { BackupMediaURL, BUP?.Header?.StorageKey, BUP?.IsAvailable, BUP?.LastRTS })
                    .Submit();
            }

            try
            {
                // The counter is incremented before the test, so passes 1 to 4 proceed and the
                // fifth Assessment fails with E4726-16.
                Check(++_assesscounter < 5, $"E4726-16: assessment retry limit exceeded.");

                if (!IsStorageReady) // missing local storage
                {
                    if (IsBackupAvailable) // accessible backup-file
                    {
                        Trace(Verbose, $"M5131-05: storage missing, backup available, restore ...");
                        QueueEvent(new RestoreEvent());
                    }
                    else if (CanCreate) // create local storage
                    {
                        QueueEvent(new CreateNewEvent());
                    }
                    else // unable to create local storage
                    {
                        throw new CubeConfigurationException($"E4725-07: CUBE storage unavailable.");
                    }
                }
                else
                {
                    // Configuration problems throw here and are turned into ErrorEvent by the
                    // catch below.
                    BackupRegistrationCheck();

                    if (IsBackupAvailable) // backup is accessible
                    {
                        // An accessible backup is registered as enabled before its keys and
                        // timestamps are compared.
                        BackupRegistrationUpdate();

                        if (BackupCheck()) // backup is up-to-date
                        {
                            QueueEvent(new PreparedEvent());
                        }
                        else // backup or storage needs update
                        {
                        }
                    }
                    else if (IsBackupConfigured) // backup is not accessible
                    {
                        // A configured URL sends StorageInquiry through BackupInquiry, which sets
                        // BUP; this Check guards that before a backup is queued into the file that
                        // is not yet available.
                        Check(BUP != null, $"E4726-11: backup-file required.");
                        BackupRegistrationUpdate();

                        QueueEvent(new BackupEvent());
                    }
                    else // no backup configured
                    {
                        Warning(ShowWarnings, $"W4726-12: HAZARD: CUBE storage BACKUP not enabled.");
                        QueueEvent(new PreparedEvent());
                    }
                }
            }
            catch (Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }

        /// <summary>
        /// Marks the states in which Assess, Backup, Restore, CreateNew and Prepared events are
        /// accepted.
        /// </summary>
        private abstract class Preparing : StateBase { }

        private class StorageInquiry : Preparing { }
        /// <summary>
        /// StorageSetup, BackupRunning and RestoreRunning are not Preparing states, so no second
        /// backup, restore or create is accepted while one of them runs.
        /// </summary>
        private class StorageSetup : StateBase { }

        private class BackupInquiry : Preparing { }
        private class BackupRunning : StateBase { }
        private class RestoreRunning : StateBase { }

        private class ContentSetup : StateBase { }
        private class ContentChecking : StateBase { }
        private class Ready : StateBase { }
        /// <summary>
        /// Terminal state holding the error that is handed to every Install caller.
        /// </summary>
        private class Failed : StateBase
        {
            public Exception Error { get; }
            public Failed(Exception error) { Error = error; }
        }


        /// <summary>
        /// Carries a StorageStatus result back to the caller of Install.
        /// </summary>
        private class InstallEvent : WaitableEventTaskBase<StorageStatus> { }
        #region helper events
        private class AssessEvent : EventBase { }
        private class CreateNewEvent : EventBase { }
        private class StoragePersonalizedEvent : EventBase { }
        private class RestoreEvent : EventBase { }
        private class BackupEvent : EventBase { }
        private class PreparedEvent : EventBase { }
        #endregion
        private class StorageStatusEvent : EventBase
        {
            public StorageStatus StorageStatus { get; }
            public BackupStatus BackupStatus { get; }
            public StorageStatusEvent(StorageStatus sstatus, BackupStatus bstatus)
            {
                // Storage status is required; backup status may be null.
                StorageStatus = sstatus ?? throw new ArgumentNullException(nameof(sstatus));
                BackupStatus = bstatus;
            }
        }
        private class BackupFileEvent : EventBase
        {
            public IStorageBackupFile BUP { get; }
            public BackupFileEvent(IStorageBackupFile bup)
            {
                BUP = bup;
            }
        }
        private class ErrorEvent : EventBase
        {
            public Exception Error { get; }
            public ErrorEvent(Exception error) { Error = error; }
        }
    }
}
