/*
 * Public file store built on the layered implementation. It offers factories for a store at a
 * location or over a stream and reports `IsReady` only in the `Connected` state. `AnchorData`,
 * `PolicyKeys` and `Load` return fixed or empty values here, and `QuerySnapshots` throws. On
 * reaching `Connected`, it runs `InitializationCompleted` before the base chain handles the
 * transition.
 */
namespace DORLERIA.Storage
    {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Security.Cryptography;

    using QUASADEX;
    using QUASADEX.Serialization;

    using Common;
    using Common.Diagnostics;

    using Security;
    using global::Security.Interfaces.Protection;
    using global::Security.Protection;
    using Changes;

    using Interfaces;
    using Repositories;


    using Serialization;
    using Implementation.FileStore;
    using Exceptions;

    public abstract class FileStore
        : FileStore1Z, IChangeSetStore, IStreamRepository, IStreamRepositoryEnumerable
        {

        public AnchorData AnchorData
            {
            [DebuggerHidden]
            get { return null; }
            }

        /// <summary>
        /// True only in `Connected`; a failed, loading or disposed store reports false.
        /// </summary>
        public bool IsReady
            {
            [DebuggerHidden]
            get { return State is FileStore01State.Connected; }
            }
            
        public IEnumerable<byte[]> PolicyKeys
            {
            [DebuggerHidden]
            get { return new byte [ 0][]; }
            }

        public event EventHandler Notify;

        [DebuggerHidden]
        protected FileStore()
            {
            }
        /// <summary>
        /// Returns a store that builds its reader and writer from the given location when they are
        /// first used.
        /// </summary>
        [DebuggerHidden]
        public static FileStore Create(string location)
            {
            return new LocalFileStore(location);
            }
        [DebuggerHidden]
        public static FileStore Create(Stream stream)
            {
            return new StreamFileStore(stream);
            }
        [DebuggerHidden]
        public override string ToString()
            {
            // Shows only the last segment of the parsed location, or nothing after the
            // parentheses' opening when the location is null.
            return GetType().Name + "(" + ( Location == null ? null : PathBuilder.Parse( Location ).Last() ) + ")";
            }

        [DebuggerHidden]
        public void Load()
            {
            }



        public IEnumerable<Snapshot> QuerySnapshots( SnapshotQueryParameters parameters )
            {
            throw new NotImplementedException( "TODO: " + this + ": @QuerySnapshots" );
            }
        /// <summary>
        /// `InitializationCompleted` runs before the base call, so it comes ahead of `OnConnected`
        /// and before the connect waiters are released for this transition.
        /// </summary>
        protected override void OnStateChanged( FileStore01State.StateBase sold, FileStore01State.StateBase snew )
            {
            if( snew is FileStore01State.Connected )
                {
                this.InitializationCompleted();
                }
            base.OnStateChanged( sold, snew );
            }

        private void TriggerNotify()
            {
            // Copying the handler to a local keeps the null check and the invoke on the same
            // delegate, even if subscribers change in between.
            var notify = this.Notify;
            notify?.Invoke( this, new EventArgs() );
            }

        }


    }
