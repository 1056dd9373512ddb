/*
 * Lays down the common shape of a security handle: abstract members for readiness, owner, URI,
 * creation, stream protection and access control, plus a state hierarchy and trace-gated logging.
 * States divide into Pending ones (Initial, Working) and Idle ones (Ready with a key context,
 * NotFound, Failed with an error), with Final outside both, so a state's category can be tested by
 * its base type. State is left abstract for the subclass that owns the machine.
 */
using System;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Configuration;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using Security.Interfaces;
using Security.Protection;
using Common;

namespace QUASADEX.Security.Implementation.SecurityHandle
{
	///	<summary>
	///	Base class for security handles
	///	</summary>
	internal abstract class SecurityHandle00Abstract : Handles.Handle, ISecurityHandle, ISecurityStreamProtectionFactory
	{
		//=====================================================  DATA


		#region Abstract methods

		public abstract bool CanCreate
		{
			get;
		}

		public abstract bool IsReady
		{
			get;
		}

		public abstract IPrincipalHandle Owner
		{
			get;
		}

		protected abstract StateBase State
		{
			get;
		}

		public abstract string URI
		{
			get;
		}

		public abstract void Create();

		#endregion

		public abstract ISecurityStreamProtection GetProtection(object parameters);
		public abstract AccessControlChangeResult SetAccessControl(AccessControlSpecifier acl, AccessControlAction action);

		#region Constructors

		protected SecurityHandle00Abstract(IExecutionTarget et) : base(et)
		{ 
		}

		#endregion

		#region States

		protected abstract class StateBase
		{
			public override string ToString()
			{
				return GetType().Name;
			}
		}

		protected abstract class Pending : StateBase
		{
		}

		/// <summary>
		/// Idle states may carry an error; only Failed insists on one.
		/// </summary>
		protected abstract class Idle : StateBase
		{
			public readonly Exception Error;

			public Idle()
			{
			}

			public Idle(Exception error)
			{
				Error = error;
			}
		}

		protected class Initial : Pending
		{
		}

		protected class Working : Pending
		{
		}

		protected class Ready : Idle
		{
			public readonly IEncryptionKeyContext KeyContext;

			public Ready(IEncryptionKeyContext keyContext)
			{
				KeyContext = keyContext;
			}
		}

		protected class NotFound : Idle
		{
			public NotFound()
			{
			}
		}

		protected class Failed : Idle
		{
			/// <summary>
			/// A null error throws before the base constructor runs, so a constructed Failed state
			/// always has Error set.
			/// </summary>
			public Failed(Exception error) : base(error ?? throw new ArgumentNullException())
			{
			}
		}

		protected class Final : StateBase
		{
		}

		#endregion

		#region Configuration

		protected bool ShowEvents
		{
			get { return ClassTrace.IsTraceEnabled(typeof(AnchorSecurityHandleEventsTraceFlag)); }
		}

		protected virtual bool Verbose
		{
			get { return ClassTrace.IsTraceEnabled(typeof(AnchorSecurityHandleVerboseTraceFlag)); }
		}

		protected virtual bool ShowWarnings
		{
			get { return ClassTrace.IsTraceEnabled(typeof(SecurityVerboseTraceFlag)); }
		}

		#endregion

		#region Protected functions

		/// <summary>
		/// Trace and Status write only when Verbose is on, while Warning also writes when
		/// ShowWarnings is on; each checks its switch on every call.
		/// </summary>
		protected void Trace(string message, params object[] data)
		{
			if(Verbose) Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
		}

		protected void Status(string message)
		{
			if(Verbose) Log.Debug("[{0,-30}] {1}", this, message);
		}

		protected void Warning(string message, params object[] data)
		{
			if(Verbose || ShowWarnings) Log.CreateWarning().WithHeader(message).WithData(data).Submit();
		}

		/// <summary>
		/// Logs whatever the trace switches say and includes the current State, which a subclass
		/// supplies.
		/// </summary>
		protected void ReportUnhandledEvent(object e)
		{
			Log.Warning("W3721-10: [{0}] unhandled event [{1}] in state [{2}].", this, e, this.State);
		}

		#endregion
	}
}
