/*
 * Keeps a single manager that maps directories to block-device containers, tracks the files opened
 * in them by handle number, and installs a setup callback and an IO callback on the native side
 * through BdCSharpSetCallback. MapDirectory must run first: it creates or reuses a container and
 * returns its key, and every later open path must start with that key. Files are opened either
 * from managed code through OpenFile or from native code through the setup callback, and both
 * routes record the file in one handle table. Native reads and writes find the file by that
 * handle. SyncRoot guards all three dictionaries, and Cleanup disposes the containers and empties
 * the tables.
 */
namespace SQL2DB.BlockDevices
{
    using Common;

    using SQL2DB.Diagnostics;
    using SQL2DB.Interop;
    using SQL2DB.Interop.BlockDeviceCallback;
    using SQL2DB.PhysicalSchema;
    using SQL2DB.BlockDevices.Data;
    using SQL2DB.BlockDevices.Abstract;

    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using Security.P4363;
    using System.Collections.Generic;
    using Common.Buffering;

    public sealed class BlockDeviceManager
    {
        /// <summary>
        /// Returns a list copied under the lock, so callers can enumerate it while other threads
        /// map new directories.
        /// </summary>
        public IEnumerable<BlockDeviceContainer> Containers
        {
            get { return this.GetContainers(); }
        }

        #region Singleton Pattern
        /// <summary>
        /// The first access builds the manager, and the constructor installs the native callbacks,
        /// so reading Instance is what connects the native side.
        /// </summary>
        public static BlockDeviceManager Instance
        {
            get
            {
                return BlockDeviceManager._instance.Value;
            }
        }

        /// <summary>
        /// Lazy's default thread-safety mode runs the factory only once, even when several threads
        /// race on first access.
        /// </summary>
        private static readonly Lazy<BlockDeviceManager> _instance
             = new Lazy<BlockDeviceManager>(() => new BlockDeviceManager());
        #endregion

        #region Class Lifetime
        /// <summary>
        /// Guards _mappedpath, _containers and _files, which are read from native callback threads
        /// as well as from managed callers.
        /// </summary>
        private readonly object SyncRoot = new object();

        private BlockDeviceManager()
        {
            this._mappedpath = new Dictionary<string, BlockDeviceContainer>();
            this._containers = new Dictionary<string, BlockDeviceContainer>();
            this._files = new Dictionary<Int32, BlockDeviceFile>();

            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            // Runs after the dictionaries are created, because the callbacks look them up as soon
            // as native code calls in.
            InstallCallback();
        }

        /// <summary>
        /// Normal process exit event handler.
        /// </summary>
        private void OnProcessExit(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ensure cleanup on process termination
        /// because of the static destructor that runs.
        /// </summary>
        ~BlockDeviceManager()
        {
            BlockDeviceManager.Cleanup();
        }

        /// <summary>
        /// Does nothing if the manager was never created, so calling it cannot create one or
        /// install callbacks. Errors are logged as a warning and not rethrown.
        /// </summary>
        public static void Cleanup()
        {
            if (BlockDeviceManager._instance.IsValueCreated)
            {
                try
                {
                    BlockDeviceManager._instance.Value.CleanupInstance();
                }
                catch (Exception error)
                {
                    Log.CreateWarning()
                        .WithHeader("E4630-18: block-device manager disposal error:")
                            .WithExceptionData(error)
                                .Submit();
                }
            }
        }

        /// <summary>
        /// Handles are dropped without closing their files. After this, an IO callback for an old
        /// handle fails lookup with FileNotFoundException, which maps to E_BD_CONTAINER_NOT_FOUND.
        /// </summary>
        private void CleanupInstance()
        {
            lock (this.SyncRoot)
            {
                this._mappedpath.Clear();
                this._files.Clear();

                foreach (var container in this._containers.Values)
                    container.Dispose();

                this._containers.Clear();
            }
        }
        #endregion

        #region Implementation
        public override string ToString() { return this.GetType().Name; }

        /// <summary>
        /// Gates the warnings from setup and device-open failures; IO failures are logged whether
        /// or not it is set.
        /// </summary>
        private Boolean Verbose
        {
            get { return ClassTrace.IsTraceEnabled(typeof(BlockDeviceVerboseTraceFlag)); }
        }

        private Boolean ShowInstallation
        {
            get { return false; }
        }

        private Boolean ShowCallback
        {
            get { return ClassTrace.IsTraceEnabled(typeof(BlockDeviceCallbackTraceFlag)); }
        }

        private Boolean ShowSetup
        {
            get { return ClassTrace.IsTraceEnabled(typeof(BlockDeviceSetupTraceFlag)); }
        }

        /// <summary>
        /// The compiler removes calls to this method unless the VERBOSE symbol is defined where
        /// they are made.
        /// </summary>
        [Conditional("VERBOSE")]
        private void Trace(Boolean condition, String message, params Object[] data)
        {
            if (condition)
                Log
                    .CreateDebug()
                        .WithHeader("[{0,-30}] {1}", this, message)
                            .WithData(data)
                                .Submit();
        }

        private void Warning(String message, params Object[] data)
        {
            this.Warning(true, message, data);
        }

        private void Warning(Boolean condition, String message, params Object[] data)
        {
            if (condition)
                Log
                    .CreateWarning()
                        .WithHeader("[{0,-30}] {1}", this, message)
                            .WithData(data)
                                .Submit();
        }

        /// <summary>
        /// For example, BDCS_DEVICE_READ becomes "READ" padded to ten characters. BDCS_STATUS is
        /// matched on its own because its name has no DEVICE prefix to trim.
        /// </summary>
        private string GetActionText(BD_CALLBACK_ACTION action)
        {
            switch (action)
            {
                case BD_CALLBACK_ACTION.BDCS_STATUS:
                    return "STATUS".PadRight(10);
                default:
                    return action.ToString().TrimPrefix("BDCS_DEVICE_").PadRight(10);
            }
        }

        public string MapDirectory(String driver, String path, ProtectionParameters security = null)
        {
            return this.MapDirectory(new BlockDeviceContainerParameters()
            {
                BlockDeviceDriver = driver,
                FilesDirectory = path,
                Protection = security,
            });
        }

        /// <summary>
        /// A null driver returns the path unchanged and creates no container. Only "cs:" is mapped,
        /// and any other driver throws NotSupportedException. The returned string is the container
        /// key that open paths must start with.
        /// </summary>
        public string MapDirectory(BlockDeviceContainerParameters p)
        {
            var device = p.BlockDeviceDriver;
            var path = p.FilesDirectory;

            if (device == null)
                return path;

            if (device == "cs:")
                return this.MapForwarderDirectory(device, path, p.Protection);

            throw new NotSupportedException("E4192-03: block device driver " + device.Quote() + " was not supported.");
        }

        /// <summary>
        /// Looks up by the directory path given to MapDirectory, not by the container key. An
        /// unmapped path throws FileNotFoundException.
        /// </summary>
        public BlockDeviceContainer OpenContainer(String path)
        {
            BlockDeviceContainer container;

            lock (this.SyncRoot)
            {
                if (!this._mappedpath.TryGetValue(path, out container))
                    throw new FileNotFoundException("E4227-01: container " + path.Quote() + " was not found.");
            }

            return container;
        }

        /// <summary>
        /// The stream wraps the same BlockDeviceFile that is registered in the handle table, so
        /// managed and native IO on that file go through one object.
        /// </summary>
        public BlockDeviceStream OpenFile(String path, DeviceKind kind = DeviceKind.DATA)
        {
            var bdf = this.DeviceFileOpen(path, kind);
            var bds = new BlockDeviceStream(bdf);

            return bds;
        }
        #endregion

        #region Callback Installation
        /// <summary>
        /// The delegates are kept in static fields so they stay reachable while native code holds
        /// their function pointers. If they were collected, native calls would land on freed
        /// thunks.
        /// </summary>
        private void InstallCallback()
        {
            _setupapi = new BD_CALLBACK_SETUP(this.CallbackSetup);
            _ioapi = new BD_CALLBACK_IO(this.CallbackIO);

            var pSetup = Marshal.GetFunctionPointerForDelegate(_setupapi);
            var pIO = Marshal.GetFunctionPointerForDelegate(_ioapi);

            BlockDeviceConfiguration.BdCSharpSetCallback(pSetup, pIO);
        }

        /// <summary>
        /// Unwraps nested TargetInvocationException layers and maps the innermost error. A
        /// StatusException gives its own Status, and a FileNotFoundException, raised for a missing
        /// container or a missing handle, gives E_BD_CONTAINER_NOT_FOUND. Anything else, including
        /// a null inner exception, gives E_DB_ACTION_EXCEPTION.
        /// </summary>
        private DB_STATUS CallbackExceptionExtract(Exception error)
        {
            do
            {
                if (error is TargetInvocationException tie)
                {
                    error = tie.InnerException;
                    continue;
                }

                if (error is StatusException statuserror)
                    return statuserror.Status;

                if (error is FileNotFoundException)
                    return DB_STATUS.E_BD_CONTAINER_NOT_FOUND;

                return DB_STATUS.E_DB_ACTION_EXCEPTION;
            }
            while (true);
        }

        /// <summary>
        /// Native entry for status, open and close. No exception reaches native code, because each
        /// failure becomes a DB_STATUS value.
        /// </summary>
        private DB_STATUS CallbackSetup(
            BD_CALLBACK_ACTION action,
            String filename,
            Int32 characteristic,
            ref Int32 handle,
            ref Int64 filesize)
        {
            // Set before the switch, so filesize stays -1 for status, close, unsupported actions
            // and failed opens. Only a successful open overwrites it.
            filesize = -1;
            DB_STATUS status;

            try
            {
                switch (action)
                {
                    case BD_CALLBACK_ACTION.BDCS_STATUS:
                        status = DB_STATUS.SUCCESS;
                        break;

                    case BD_CALLBACK_ACTION.BDCS_DEVICE_OPEN:
                        // The native characteristic integer is cast to DeviceKind without a range
                        // check.
                        handle = this.DeviceOpen(filename, (DeviceKind)characteristic, out filesize);
                        status = DB_STATUS.SUCCESS;
                        break;

                    case BD_CALLBACK_ACTION.BDCS_DEVICE_CLOSE:
                        this.DeviceClose(handle);
                        status = DB_STATUS.SUCCESS;
                        break;

                    default:
                        status = DB_STATUS.E_BD_ACTION_UNSUPPORTED;
                        break;
                }
            }
            catch (Exception error)
            {
                status = this.CallbackExceptionExtract(error);

                this.Warning(this.Verbose,
                    "W4192-17: BDCS setup failed " + status.ToString() + " [" + error.GetType().Name + "]:", error);
            }
            finally
            {
                /* no-op */
            }

            return status;
        }

        /// <summary>
        /// Native entry for reads and writes. The lba is used as the byte offset in the file, the
        /// native pointer is the buffer, and the buffer offset is 0.
        /// </summary>
        private DB_STATUS CallbackIO(
            BD_CALLBACK_ACTION action,
            Int32 handle,
            Int64 lba,
            IntPtr buffer,
            Int32 length)
        {
            var status = DB_STATUS.SUCCESS;

            try
            {
                // The lookup runs before the action is checked, so an unknown handle returns
                // E_BD_CONTAINER_NOT_FOUND even for an unsupported action.
                var file = this.LookupFile(handle);
                var io = new IOParameters(lba, length, buffer, 0);

                switch (action)
                {
                    case BD_CALLBACK_ACTION.BDCS_DEVICE_READ:
                        file.Read(io);
                        break;

                    case BD_CALLBACK_ACTION.BDCS_DEVICE_WRITE:
                        file.Write(io);
                        break;

                    default:
                        status = DB_STATUS.E_BD_ACTION_UNSUPPORTED;
                        break;
                }
            }
            catch(Exception error)
            {
                // The status is taken from the full exception before PruneToSignificant changes
                // the one that is logged.
                status = this.CallbackExceptionExtract(error);

                error = error
                    .PruneToSignificant();

                this.Warning(
                    "W4193-01: BDCS callback IO failed " + status.ToString() + " [" + error.GetType().Name + "]: " + error.Message,
                    error);
            }
            finally
            {
                /* no-op */
            }

            return status;
        }

        /// <summary>
        /// Keyed by container key, the first element of an open path, not by directory path.
        /// </summary>
        private BlockDeviceContainer LookupContainer(string containerkey)
        {
            BlockDeviceContainer bdc;

            lock (this.SyncRoot)
            {
                if (!this._containers.TryGetValue(containerkey, out bdc))
                    throw new FileNotFoundException("E4192-19: BDCS container " + containerkey.Quote() + " was not found.");
            }

            return bdc;
        }

        private BlockDeviceFile LookupFile(Int32 filenumber)
        {
            BlockDeviceFile handle;

            lock (this.SyncRoot)
            {
                if (!this._files.TryGetValue(filenumber, out handle))
                    throw new FileNotFoundException("E4193-02: BDCS file number not found.");
            }

            return handle;
        }

        /// <summary>
        /// Open file and return notification record.
        /// </summary>
        private BlockDeviceFile DeviceFileOpen(String filepath, DeviceKind character)
        {
            // The first path element picks the container, and the remaining elements are rejoined
            // into the name inside it. For example, elements [K, a, b] open the name built from
            // [a, b] in container K.
            var pathelements = PathBuilder.Parse(filepath);
            BlockDeviceFile bdf;

            var filename = pathelements
                .Skip(1)
                    .ToPath();

            lock (this.SyncRoot)
            {
                // The lock is held across the container's Open, so concurrent opens and the table
                // update cannot interleave.
                bdf = this.LookupContainer(pathelements.First())
                    .Open(filename, character);

                // BDCS Re-Open
                if (!this._files.ContainsKey(bdf.HandleNumber))
                    this._files[bdf.HandleNumber] = bdf;
            }

            return bdf;
        }

        /// <summary>
        /// Logs the failure only when Verbose is set, then rethrows with the stack preserved so
        /// CallbackSetup can turn it into a status.
        /// </summary>
        private int DeviceOpen(
            string filepath,
            DeviceKind character,
            out Int64 filesize)
        {
            int filenumber;

            try
            {
                var bdf = this.DeviceFileOpen(filepath, character);
                filesize = bdf.FileSize;
                filenumber = bdf.HandleNumber;
            }
            catch (Exception error)
            {
                this.Warning(this.Verbose, "W4281-11: BDCS device open error [" + error.GetType().Name + "]:", error);
                throw error.PreserveStackTrace();
            }

            return filenumber;
        }

        private void DeviceClose(
            Int32 filenumber)
        {
            // Handle 0 is ignored. Closing leaves the entry in _files, so the handle can still be
            // looked up afterwards.
            if (filenumber != 0)
            {
                lock (this.SyncRoot)
                {
                    if (this._files.TryGetValue(filenumber, out var file))
                        file.Close();
                    else
                        this.Warning("W4192-26: BDCS file number " + filenumber + " was not found.");
                }
            }
        }
        #endregion

        #region Payload Containers
        /// <summary>
        /// Keeps one container per directory path. A repeated call returns the existing key, and
        /// protection is applied only when the container is first created, so later security
        /// arguments for the same path have no effect.
        /// </summary>
        private string MapForwarderDirectory(string driver, String path, ProtectionParameters security)
        {
            string containerkey;

            lock (this.SyncRoot)
            {
                BlockDeviceContainer container;

                if (!this._mappedpath.TryGetValue(path, out container))
                {
                    container = new BDCS4225(path);
                    this._mappedpath
                        .Add(path, container);
                    // Dictionary.Add throws if a container key is already present.
                    this._containers
                        .Add(container.ContainerKey, container);

                    if (security != null)
                        container.SetProtection(security);
                }

                containerkey = container.ContainerKey;
            }

            return containerkey;
        }

        private IEnumerable<BlockDeviceContainer> GetContainers()
        {
            lock (this.SyncRoot)
            {
                return this._containers.Values.ToList();
            }
        }
        #endregion

        #region Class data
        /// <summary>
        /// _containers is keyed by container key, _mappedpath by mapped directory path (both hold
        /// the same container objects), and _files by file handle number.
        /// </summary>
        private Dictionary<String, BlockDeviceContainer> _containers;
        private Dictionary<String, BlockDeviceContainer> _mappedpath;
        private Dictionary<Int32, BlockDeviceFile> _files;
        private static BD_CALLBACK_SETUP _setupapi;
        private static BD_CALLBACK_IO _ioapi;
        #endregion
    }
}
