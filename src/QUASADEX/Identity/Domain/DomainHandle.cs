#region Imports

using Common;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using QUASADEX.Attributes;
using QUASADEX.Catalog;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Cube;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Sources;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Network;
using QUASADEX.Extensions;
using QUASADEX.Identity.Domain.Events;
using QUASADEX.Identity.Domain.Implementation;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Platform;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Cube;
using QUASADEX.Trust.Statements;
using QUASADEX.Trust.Scopes;

#endregion

namespace QUASADEX.Identity.Domain
{
	/// <summary>
	/// [[Command Dispatch & Handles.cd | DomainHandle ]]
	///
	/// Encapsulates a domain object.
	///
	/// This object is thread safe.
	/// </summary>
	[HtmlConverter("IdentityToHtmlConverter")]
	internal class DomainHandle
		: Implementation.HandleObject.DomainHandle0Z0
		, IServiceProvider
		, IDomainHandleInitialization
		, ITrustContainer
	{
		private readonly IDomainManager		_parent;
		private readonly DomainSpecifier	_specifier;
		private readonly ManualResetEvent	_storageready;

		private readonly ManualResetEvent	_readysignal;
		private readonly Lazy<bool>			_issuperior;

		private readonly TimerScheduler		_scheduler;

		public const int DefaultTimeout = 25000;		// 25 seconds.

		protected	override	IStorageConverter			StorageConverter		=> ObjectFactory.GetService<IStorageConverter>();
		protected	override	IServiceLocatorConverter	ServiceLocatorConverter	=> ObjectFactory.GetService<IServiceLocatorConverter>();

		public		override		string					Name			=> _specifier.Name;
		public		override		DomainSpecifier			Specifier		=> _specifier;
		protected	override		IDomainHandle			ThisHandle		=> this;				// personality: in this case, need to surface the fully qualified type for callback purposes.
		protected	override		bool					IsHomeDomain	=> Target.IsHomeDomain(Name);
		public		override		bool					IsSuperior		=> _issuperior.Value;

		public event EventHandler StateChanged;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DomainHandle"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="domspec">The domain specifier.</param>
        /// <exception cref="ArgumentNullException">
		/// 'domspec'
		/// </exception>
		public DomainHandle(IDomainManager parent, DomainSpecifier domspec)
            : base(((IObjectWithExecutionTarget)parent).Target)
        {
			_parent		= parent;		// IDomainManager
			// Deferred because asking the parent in the constructor would query a handle that is
			// not yet fully built; the value is computed once on first read and then cached.
			_issuperior	= new Lazy<bool>(()	=> _parent.IsSuperior(Specifier));

            // Null is rejected here, but _parent and _issuperior are already set, so a failing
            // constructor still leaves no usable handle.
            _specifier = domspec ?? throw new ArgumentNullException();

			_storageready	= new ManualResetEvent(false);
			_readysignal	= new ManualResetEvent(false);

			_scheduler	= new TimerScheduler();
		}

		#endregion Constructor

		#region IStereoType implementation

		/// <summary>
		/// Returns the classifying <see cref="IStereoType"/> {kind} for this object.
		/// </summary>
		/// <returns></returns>
		public override StereoType GetKind()
		{
			return new DomainStereoType();
		}


		#endregion IStereoType implementation

		#region IHandle implementation

		/// <summary>
		/// Returns a value indicating the execution [candidacy] {readiness to execute} of the object instance.
		/// </summary>
		/// <returns>An object state value.</returns>
		public override ObjectState GetObjectState()
		{
			// States are read under the lock so a transition in progress cannot be seen half-done;
			// anything not listed maps to Unavailable.
			lock (Lock)
			{
				if (State is DomainHandle.Initial)			{	return ObjectState.initial;				}
				if (State is DomainHandle.Ready)			{	return ObjectState.ready;				}
				if (State is DomainHandle.StorageClosed)	{	return ObjectState.closed;				}

				if (	State is DomainHandle.StorageState
					||	State is DomainHandle.Search)		{	return ObjectState.working;				}

				return ObjectState.unavailable;
			}
		}

		/// <summary>
		/// Provides an opportunity for subclasses to participate in object destruction.
		/// Queues a cleanup event before the base class closes the object.
		/// </summary>
		protected override void Closing()
		{
			// The cleanup event is queued before the base close so it reaches the machine while
			// the queue is still open.
			QueueEvent(new CleanupEvent());
			base.Closing();
		}

		#endregion IHandle implementation

		#region IServiceProvider implementation

		/// <summary>
		/// Gets the specified service.  This method provides a general gateway to services and mechanisms offered
		/// by a class, that isn't overtly exposed on the surface of the interfaces it implements. 
		/// </summary>
		/// <param name="stype">The type to satisfy or provide.</param>
		/// <returns>An object of the requested type or a reference to same, NULL if no service of the requested type.</returns>
		public object GetService(Type stype)
		{
			if (stype == typeof(ITrustCollection))	{	return Trust;		}
			// Any type this handle can be assigned to returns the handle itself, so callers can
			// ask for its own interfaces.
			if (stype.IsAssignableFrom(GetType()))	{	return this;		}



			// Storage is deliberately not handed out through this gateway; callers always get null
			// for it.
			if (typeof(ICubeStorage).IsAssignableFrom(stype))
			{
				Log.Restraint("R2489-20: TODO: DomainHandle storage service no longer accessible via [IServiceProvider].");
				return null;
			}

			return null;
		}


		#endregion IServiceProvider implementation

		#region IDomainHandle implementation

		#region IDomainHandleInitialization implementation

		/// <summary>
		/// When the handle is still in its initial state, starts its initialization phase asynchronously.
		/// </summary>
		public void Initialize()
		{
			if (State is DomainHandle.Initial)
			{
				// Queued from a separate task so the caller never blocks on the event queue; a
				// handle that has left its initial state ignores the call.
				new Task(()	=> QueueEvent(new InitializeTriggerEvent())).Start();	// triggers the domain handle to start a blocking initialization phase from a shared state.
			}
		}

		/// <summary>
		/// External manifests are not supported by domain handles.
		/// </summary>
		/// <param name="manifest">The publication manifest for the value.</param>
		/// <param name="source">The specifier of the trust-list value.</param>
		public void SetManifest(IReadOnlyPublicationRecord manifest, InformationSourceSpecifier source)
		{
			throw new NotSupportedException("E2170-14: domain handles does not support external manifest.");
		}

		#endregion IDomainHandleInitialization implementation

		#region DomainHandle public methods

		/// <summary>
		/// Issues a wait-ready event.  Without a completion callback, the call blocks until the event has been processed
		/// and validated; with one, the call returns at once and the callback is invoked when the event completes.
		/// </summary>
		/// <param name="timeout">(optional) (seconds) the amount of time to wait, 15 if zero.</param>
		/// <param name="completion">(optional) alternative to waiting; if given, this call is asynchronous.</param>
		public void WaitReady(double timeout = 0, Action completion = null)
		{
			// A zero timeout means the default of 15 seconds; any other value, negative included,
			// is passed on unchanged.
			timeout	= (0 == timeout) ? 15 : timeout;

			var x = new WaitReadyEvent(timeout);

			if (completion != null)
			{
				x.OnComplete += (sender, u)	=> completion();
			}

			// QueueEvent hands back the same event, so the callback attached above stays on the
			// instance that gets processed.
			x = QueueEvent(x);
			if (null == completion)
			{
				// Blocks until the event completes, then rethrows any failure it recorded; only
				// taken when no callback was given.
				x.WaitAndValidate();	// problems are exceptions
			}
		}

		#endregion DomainHandle public methods

		public void Invalidate()
		{
			QueueEvent(new RequeryEvent());		
		}

		#endregion IDomainHandle implementation

		#region DomainHandle protected methods

		/// <summary>
		/// Looks up the domain handle for this specifier in the parent execution target, if there is one.
		/// </summary>
		/// <returns>True when the parent returned a domain handle.</returns>
		protected		override		bool			TryGetParentDomainHandle(out IDomainHandle existing)
		{
			// Stays null when the target has no parent or the lookup throws; the error is logged
			// and swallowed, so the result is false.
			existing = null;

			if (Target is IExecutionTargetChild)
			{
                IExecutionTarget parent = (Target as IExecutionTargetChild).Parent;
				if (parent != null)
				{
					var find = new DomainLookupCommand { Argument = _specifier };

					try						{	existing = parent.Execute(find) as IDomainHandle;									}
					catch	(Exception ex)	{	Log.Warning("[{0}] error in [TryGetParentDomainHandle]:\n{1}", this, ex.ToSummaryString());	}
				}
			}

			return null != existing;
		}

        /// <summary>
        /// The superior domain is kept in the superior catalog of the domain manager.
        /// </summary>
		protected	override	bool		TryGetStorageFromManager(out StorageLocator locator)
		{
			locator = IsSuperior ? new Commands.Storage.SuperiorStorageLocator() : null;
			return locator != null;
		}

        /// <summary>
        /// Gets the registered storage locator or NULL if not found.
        /// </summary>
        /// <param name="storagelocator">The storage locator or NULL.</param>
        /// <returns>Success or fail.</returns>
		protected	override	bool		TryGetStorageLocatorFromConfiguration(out StorageLocator storagelocator)
		{
			storagelocator = null;

			// The configuration lookup runs in the no-wait context so it cannot block on this
			// handle's own pending events.
			using (var ec = CreateDomainHandleContext())
			{
				var service = ConfigurationBroker.Instance.GetServiceLocatorFromConfiguration(ec, Name, new StorageServiceSpecifier());

				if (service == null)
				{
					return false;
				}

				// Only reached when configuration has a storage service for this domain name;
				// otherwise the out value stays null.
				storagelocator	= StorageConverter.ConvertToAdapterStorageLocator(null, service, false);
			}

			return true;			
		}

		/// <summary>
		/// Opens the storage at the given locator in a no-wait context.  Must not be called while processing events.
		/// </summary>
		/// <param name="locator">The locator.</param>
		/// <param name="storage">Resulting storage.</param>
		/// <returns></returns>
		protected		override		bool	TryOpenStorage(StorageLocator locator, out ICubeStorage storage)
		{
			// Throws if called on the event-processing thread, since opening storage there could
			// wait on events that thread must process.
			ValidateEventProcessing(false); // none of the methods can block on pending events..

			using (var ec = CreateDomainHandleContext())
			{
				storage	= Target.OpenCube(locator);
			}
			// Always reports success; a failure in OpenCube comes out as an exception, not as
			// false.
			return true;
		}

		/// <summary>
		/// Triggers the state changed event.
		/// </summary>
		protected override void TriggerStateChanged()
		{
			var handler = StateChanged;
			// The handler is copied first so an unsubscribe between check and call cannot leave it
			// null; it runs on its own task so subscribers never block the state machine.
			if (handler != null)	{	new Task(()	=> { handler(this, null); } ).Start();	}
		}

		#region Storage Connection

		/// <summary>
		/// Creates the don't wait context that other commands should run in if the domain handle is asking for anything.
		/// </summary>
		/// <returns>An {IExecutionContext}--></returns>
		protected override IExecutionContext CreateDomainHandleContext()
		{
			return ObjectFactory.CreateInstance<IDomainHandleNoWaitContext>(Target);	// operate in a no-wait event / service context.
		}

		/// <summary>
		/// Connects to the default storage at the domain's https end point.
		/// </summary>
		/// <param name="storage">The storage.</param>
		/// <returns></returns>
		protected override	bool		TryConnectStorageDefault(out ICubeStorage storage)
		{
			storage = null;

			var service	= new StorageServiceSpecifier();			// the service we are interested in - for right or for wrong.
			var point	= new UrlEndPointDescriptor { URL = "https://" + Name	};	// end point url		
			var reqt	= new ServiceLocator();

			reqt.AddSpecifier(service);				// set as service locator argument.
			reqt.AddEndPoint(point);				// push here...
			try
			{
				ICubeStorage stg	= Target.OpenCube(reqt);
				var bind			= new CubeDomainBindCommand{ Adapter = stg, Domain = _specifier.Name };

				// The raw cube is bound to this domain so later reads use the domain-specific
				// storage, not the shared adapter.
				Target.ExecuteExtract<ICubeStorage>(bind, out storage);		// load a domain specific storage reference.
			}
			catch	(Exception ex)
			{
				// Failure only logs; the result then depends on whether storage was set before the
				// exception.
				Log.Warning("Domain failed to open {0}:\n{1}", point.URL, ex.ToSummaryString());
			}
			return null != storage;
		}

		#endregion Storage Connection

		/// <summary>
		/// Returns the URLs from which the domain's trust-list or domain manifest is retrieved.
		/// </summary>
		/// <returns></returns>
		protected	override	IEnumerable<Uri>	GetTrustListURLs(ManifestKind kind)
		{
			// Any kind other than TrustList asks for the domain manifest.
			var what	= kind == ManifestKind.TrustList ? "trust-list" : "domain";
			var enm		= new DomainManifestSourceUriEnumerator(Name);

			return	enm.GetURLs(what);
		}

		/// <summary>
		/// Executes a domain manifest changed command for this handle in a no-wait context.
		/// </summary>
		protected	override	void				NotifyDomainReady()
		{
			// Runs in the no-wait context so the command cannot block on this handle's queue,
			// which would swallow the launch event still being processed.
			using (CreateDomainHandleContext()/*ec*/)	// MUST execute in a non-blocking context (asynchronous).. or we will EAT OUR launch event
			{
				var dsx	= new DomainManifestChangedCommand { DomainHandle = this};

				Target.Execute(dsx);
			}
		}

		#endregion DomainHandle protected methods
	}
}
