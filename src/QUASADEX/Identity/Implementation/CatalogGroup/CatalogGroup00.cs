/*
 * Defines the abstract base for a catalog-backed group handle built on a manifest group. It
 * declares the states (Initial, Loading, Publishing, Ready, NotFound, Failed, Final) and the
 * events that drive them; some events can be waited on and others cannot. Some states and events
 * carry data: a publication descriptor, a publication record with its membership table, or an
 * exception. It also supplies trace helpers and a warning for events that arrive in a state with
 * no handler. Subclasses provide the storage, anchor, current record and signer rules, and these
 * decide whether the group can be modified.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using QUASADEX.Commands;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Trust;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;

using Common;

using Communication.Interfaces;

using Cube;

using Security;

namespace QUASADEX.Identity.Implementation.CatalogGroup
{
    abstract class CatalogGroup00 : Groups.ManifestGroupHandle
    {
        /// <summary>
        /// Passes the execution target straight to the manifest group base; this layer keeps no
        /// state of its own.
        /// </summary>
        protected CatalogGroup00(IExecutionTarget et) : base(et) { }

        /// <summary>
        /// ToString returns the runtime type name, so logs show a state as "Ready" or "Failed"
        /// rather than a full nested type name.
        /// </summary>
        protected abstract class CatalogGroupState                                  { public override String ToString() => GetType().Name; }
        protected           class Initial         : CatalogGroupState               {}
        protected           class Loading         : CatalogGroupState               {}
        /// <summary>
        /// Publishing holds the descriptor of the publication in progress, so the event that
        /// completes it can find what was sent.
        /// </summary>
        protected           class Publishing      : CatalogGroupState { public readonly PublicationDescriptor Descriptor ; 
                                                                        public                  Publishing(PublicationDescriptor descriptor) { Descriptor = descriptor; } }
        /// <summary>
        /// Ready pairs the loaded publication record with its membership table; Modified is a
        /// writable flag, unlike the two readonly fields.
        /// </summary>
        protected           class Ready           : CatalogGroupState { public readonly IPublicationRecord    PR;
                                                                        public readonly IMembershipTable      Table ;
                                                                        public                                Boolean Modified;
                                                                        public               Ready(IPublicationRecord pr,IMembershipTable table) { PR = pr; Table = table; }
                                                                        /// <summary>
                                                                        /// Shows the state as "Ready(modified)" when Modified
                                                                        /// is set, or "Ready(loaded)" otherwise.
                                                                        /// </summary>
                                                                        public override String ToString()   => base.ToString()+"("+(Modified?"modified":"loaded")+")"; }
        protected           class NotFound        : CatalogGroupState               {}
        /// <summary>
        /// Failed keeps the exception so that later callers can be given the same error.
        /// </summary>
        protected           class Failed          : CatalogGroupState { public readonly Exception Error;
                                                                        public                  Failed(Exception error) { Error = error; } }
        protected           class Final           : CatalogGroupState               {}
        protected  abstract class CatalogGroupEvent                                 { public override String ToString() => GetType().Name; }
        /// <summary>
        /// Events under this base derive from WaitableEvent, so a caller can wait on them; events
        /// under CatalogGroupEvent have no waitable base.
        /// </summary>
        protected   abstract class CatalogGroupWaitableEvent : WaitableEvent        { public override String ToString() => base.GetType().Name; }
        protected          class InitializeEvent             : CatalogGroupWaitableEvent {}
        /// <summary>
        /// WasQueued is a writable flag carried with the refresh request for its handler to set or
        /// read.
        /// </summary>
        protected          class RefreshEvent                : CatalogGroupWaitableEvent { public   Boolean  WasQueued; }
        protected          class ValidateTableEvent          : CatalogGroupEvent {}
        /// <summary>
        /// Result is a writable slot that carries the membership table back to whoever waits on the
        /// event.
        /// </summary>
        protected          class GetTableEvent               : CatalogGroupWaitableEvent { public IMembershipTable Result; }
        /// <summary>
        /// Carries the outcome of a manifest search as a record and an exception, both passed in
        /// together.
        /// </summary>
        protected          class SearchManifestResultEvent   : CatalogGroupEvent { public readonly IPublicationRecord Result;
                                                                                   public readonly Exception            Error;
                                                                                   public               SearchManifestResultEvent(IPublicationRecord result,Exception error) { Result = result; Error = error; } }
        protected          class PublishManifestEvent        : CatalogGroupEvent { }
        protected          class PublishCompleteEvent        : CatalogGroupEvent { }
        protected          class TableModifiedEvent          : CatalogGroupEvent { }
        protected          class CommitChangesEvent          : CatalogGroupWaitableEvent { }
        protected          class ClosingEvent                : CatalogGroupEvent { }
        /// <summary>
        /// Carries an exception into the event flow as an ordinary event rather than a thrown
        /// error.
        /// </summary>
        protected          class ErrorEvent                  : CatalogGroupEvent { public readonly Exception Error;
                                                                                   public                     ErrorEvent(Exception error) { Error = error; } }
        
        /// <summary>
        /// Each of these flags is read from ClassTrace on every access, so turning tracing on or
        /// off at run time takes effect at the next check.
        /// </summary>
        protected bool Verbose        { get { return Common.ClassTrace.IsTraceEnabled(typeof(GroupHandleVerboseTraceFlag));  } }
        protected bool ShowState      { get { return Common.ClassTrace.IsTraceEnabled(typeof(GroupHandleStateTraceFlag));    } }
		protected bool ShowEvents     { get { return Common.ClassTrace.IsTraceEnabled(typeof(GroupHandleEventsTraceFlag));   } }

        /// <summary>
        /// Writes only when verbose tracing is on; the header pads this handle's text to 30
        /// characters so the messages line up.
        /// </summary>
        protected void Trace(String message      ) { if(Verbose == true) Log.CreateDebug().WithHeader("[{0,-30}] {1}",this,message).Submit(); }
        /// <summary>
        /// Logs at warning level whatever the trace flags are, naming the handle, the event and the
        /// current State.
        /// </summary>
        protected void ReportUnhandledEvent(Object e)   { Log.Warning("E3185-08: [{0}] unhandled event [{1}] in state [{2}].",this,e,State); }
        
        /// <summary>
        /// Tells RegisterSecurity whether the record it is given is the group's initial manifest or
        /// its current one.
        /// </summary>
        protected enum RegisterSecurityDisposition { InitialManifest, CurrentManifest }

        public    abstract AccessControlSpecifier                  InitialAccessControl { get; }
        public    abstract QUASADEX.Commands.Namespace.Anchor           Anchor { get; }
        public    abstract QUASADEX.Interfaces.ICubeStorage             Catalog { get; }
        protected abstract Boolean                                 CreateIf { get; }
        protected abstract IPublicationRecord                      Current { get; }
        protected abstract DateTime                                CurrentVersion { get; }
        protected abstract Object[]                                Elements { get; }
        public    abstract String                                  Label { get; }
        protected abstract CatalogGroupState                       State { get; }

        public    abstract QUASADEX.Interfaces.IPrincipalHandle Owner { get; }
        public    abstract IEnumerable<IIdentityReference> ManifestSigners { get; }

        protected abstract void AddManifestSigner(IPrincipalHandle signer);
        protected abstract PublicationDescriptor CreateGroupPublication(IMembershipTable source = null);
        protected abstract void RegisterSecurity(IPublicationRecord initial,RegisterSecurityDisposition disposition);
        protected abstract Boolean QualifyManifestSigners(TrustStatement signers);
        protected abstract Boolean IsAcceptableManifestSigner(IPrincipalHandle principal);

        /// <summary>
        /// By default the group can be modified only when the Owner principal passes
        /// IsAcceptableManifestSigner; subclasses may override this.
        /// </summary>
        public    virtual  Boolean CanModify => IsAcceptableManifestSigner(Owner);
    }
}
