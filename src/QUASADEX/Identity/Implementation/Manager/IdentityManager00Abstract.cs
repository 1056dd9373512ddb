/*
 * Abstract root of the identity manager. It is a ManagerObject that answers both the public
 * manager interface and the interface that identity entries use to call back. Each operation is
 * left abstract for later layers to fill in: registration, queries, default identity, groups, the
 * remote factory and notifications. The class itself supplies only logging helpers, ToString and
 * the OnDefaultIdentitySet hook. Those later layers are stacked by inheritance: default identity,
 * inquiry, trust, remoting, keys and groups.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Trust;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Manager;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Executive;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Converter;
using QUASADEX.Security;
using QUASADEX.Security.Authentication;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Notifications;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Common;
using Security;
using Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Communication.Interfaces;

namespace QUASADEX.Identity.Implementation.Manager
{
    abstract class IdentityManager00Abstract : ManagerObject, IIdentityManager, IIdentityManagerToEntry
    {
        public abstract IPrincipalHandle DefaultPrincipal { get; }
        public abstract ITrustCollection Trust { get; }

        public abstract IGroupHandle GetBuiltInGroup(string name);
        public abstract object GetService(Type serviceType);
        public abstract IEnumerable<IPrincipalHandle> Query(IQualifier qualifier, Int32 maxcount = 1);
        public abstract IEnumerable<IPrincipalHandle> Query(Func<IPrincipalHandle,Boolean> filter = null);
        public abstract IPrincipalHandle Register(IPrincipalHandle handle, Boolean wait);
        public abstract IPrincipalHandle Register(IExecutionContext ec, IKeyStoreHandle store, ICertificate cert);
        public abstract void SetDefaultIdentity(IPrincipalHandle identity);
        public abstract ICollectionPrincipalFactory GetRemotePrincipalFactory();
        public abstract void AddQualifierEntry(String name, IIdentityEntry entry);
        public abstract void SetEntryName(String name, IdentityKeyEntry kentry, bool add);
        public abstract void TriggerNotification(IIdentityEntry kentry, NotificationStereoType notifykind);
        public abstract IGroupHandle OpenGroup(String key, Func<IGroupHandle> factory);
        /// <summary>
        /// This auto-property has no initializer and no setter, so it yields null unless a layer
        /// overrides it; the keys layer does.
        /// </summary>
        public virtual IEnumerable<IPrincipalHandle> Keys { get; }

        public IdentityManager00Abstract(IExecutionTarget et)
            : base(et)
        {
        }

        /// <summary>
        /// Both flags are read from ClassTrace on each access and are not cached.
        /// </summary>
        protected bool         Verbose { get { return Common.ClassTrace.IsTraceEnabled(typeof(IdentityManagerTraceFlag));  } }
        protected bool    ShowEvidence { get { return Common.ClassTrace.IsTraceEnabled(typeof(TrustEvidenceTraceFlag));    } }

        public override string ToString()
        {
            // Casts the target identifier to BinaryIdentifier and prints its data as text; any
            // other identifier type makes the cast throw.
            return GetType().Name+"("+((BinaryIdentifier)Target.TargetIdentifier).Data.To7String()+")";
        }
        internal void Trace(string message)
        {
            // Writes only when the manager trace flag is on; it is internal, so other classes in
            // the assembly can call it too.
            if (Verbose==true) Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
        }
        /// <summary>
        /// Always submitted, whatever the trace flags are; the message becomes the header and the
        /// arguments are attached as data.
        /// </summary>
        protected void Warning(string message,params object[] data)
        {
            Log.CreateWarning().WithHeader(message).WithData(data).Submit();
        }
        /// <summary>
        /// Called by SetDefaultIdentity only when the default principal actually changes, and after
        /// the lock has been released.
        /// </summary>
        protected virtual void OnDefaultIdentitySet()
        {
        }
    }
}
