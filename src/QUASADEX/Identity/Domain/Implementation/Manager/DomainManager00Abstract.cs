/*
 * Declares the base layer of the domain manager: its debug flags, its state and event types, and
 * the abstract members that later layers fill in. Events carry their inputs plus public result
 * fields that a handler sets; the waitable ones derive from WaitableEvent, which the shown code
 * finishes with Complete and awaits with WaitAndValidate. Trace writes debug output only when
 * Verbose is set.
 */
#region Imports

using System.Diagnostics;
using Common;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Identity;

#endregion Imports

namespace QUASADEX.Identity.Domain.Implementation.Manager
	{
	internal abstract class	DomainManager00Abstract : ManagerObject, IDomainManager
		{
		/// <summary>
		/// Verbose gates Trace, ShowEvents makes the state machine log before and after every
		/// event, and ShowState (or ShowEvents) logs each state transition; all three start off.
		/// </summary>
		protected																bool													Verbose																			= false;
		protected																bool													ShowEvents																		= false;
		protected																bool													ShowState																		= false;

		#region Manager handle abstraction
		/// <summary>
		/// ToString returns the concrete type name, so the state logs print states such as
		/// "Initial".
		/// </summary>
		protected abstract class	ManagerState							{	public override	string				ToString()																{	return GetType().Name;																		}	}
		/// <summary>
		/// The state the manager's machine is constructed in.
		/// </summary>
		protected			class	Initial							:	ManagerState	{	public Initial()																														{																			} }
		#endregion Manager handle states
		
		#region Manager Events
		protected abstract class			ManagerEvent													{	public override string				ToString()																{	return GetType().Name;																		}	}
		protected abstract class			ManagerWaitableEvent		:	WaitableEvent						{	public override string				ToString()																{	return base.GetType().Name;																	}	}
		/// <summary>
		/// A null NewStrategy only asks for the current strategy; the handler puts the strategy in
		/// effect into Result and completes the event, passing any error through Complete.
		/// </summary>
		protected			class			StrategyEvent				:	ManagerWaitableEvent				{	public readonly	IExecutionContext		EC; public readonly IDomainResolutionStrategy	NewStrategy; public IDomainResolutionStrategy	Result;
																					public	StrategyEvent(IExecutionContext ec, IDomainResolutionStrategy newstrategy = null)
																						{
																						EC						= ec;
																						NewStrategy				= newstrategy;
																						}																					}
		/// <summary>
		/// Filled by the handler; DomainManager.GetDomainCollection turns each handle into one
		/// status entry.
		/// </summary>
		protected			class			GetDomainStatusEvent		:	ManagerWaitableEvent				{	public	IDomainHandle[]			Results;																							}
		/// <summary>
		/// Carries the inputs of a single domain lookup; Result is left for the handler to set.
		/// </summary>
		protected			class			GetEntryEvent				:	ManagerWaitableEvent				{	public	DomainSpecifier			Specifier; public	bool			CreateIf; public	bool	CanWait;
																					public	IDomainHandle			Result;
																					public	GetEntryEvent(DomainSpecifier specifier, bool createIf, bool canWait)
																						{
																						Specifier				= specifier;
																						CreateIf				= createIf;
																						CanWait					= canWait;
																						}																					}
		#endregion Domain manager events
		#region Abstracted interface implementation

		public abstract	DomainStatusResultCollection			GetDomainCollection					(IExecutionContext ec);

		public abstract	IDomainResolutionStrategy				GetResolutionStrategy				(IExecutionContext ec);
		public abstract	IDomainResolutionStrategy				SetResolutionStrategy				(IExecutionContext ec, IDomainResolutionStrategy strategy);

		public abstract	IDomainHandle							Load								(IExecutionContext ec,
																										 DomainLoadParameters parameters);

		public abstract	IDomainHandle							Lookup								(IExecutionContext ec,
																										 DomainSpecifier domspec,
																										 bool createif	= true,
																										 bool wait		= true);
		public abstract	bool									IsSuperior							(DomainSpecifier domspec);

		#endregion Abstracted interface implementation

		#region protected methods
		protected abstract	void							ProcessStrategy						(StrategyEvent e);
		/// <summary>
		/// GetDefaultStrategy calls this with createif false and treats a null result as the
		/// acquisition service being unavailable.
		/// </summary>
		protected abstract	IDomainHandleInitialization		GetDomainEntry						(DomainSpecifier domspec, bool createif);
		#endregion protected methods
		#region Constructor
		protected			DomainManager00Abstract(IExecutionTarget et)
			: base(et)
			{
			}
		#endregion Constructor
		#region Diagnostics	
		/// <summary>
		/// Because of Conditional("DEBUG"), calls to Trace and the evaluation of their arguments
		/// are dropped from builds without DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		protected void Trace(string message)
			{
			if (Verbose)
				{
				Log.Debug("[{0,-30}] {1}", this, message);
				}
			} 
		#endregion Diagnostics
		} 
	}
