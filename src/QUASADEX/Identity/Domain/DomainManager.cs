#region Imports

using System.Linq;

using Common;

using QUASADEX.Interfaces;
using QUASADEX.Platform;
using QUASADEX.Handles;
using QUASADEX.Extensions;
using QUASADEX.Exceptions;


using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identifiers;


using QUASADEX.StereoTypes;

using QUASADEX.Interfaces.Identity;

using QUASADEX.Identity.Domain.Events;
using QUASADEX.Identity.Domain.Implementation;
using QUASADEX.Identity.Strategies;


using QUASADEX.Trust;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Diagnostics;

#endregion Imports


namespace QUASADEX.Identity.Domain 
	{ 
	/// <summary>
	/// [[Command Dispatch & Handles.cd | DomainManager ]]
	///
	/// The DomainManager is entry point for the domain services.   Use this class to load domains and
	/// setup and tear down domain infrastructure.
	///
	/// </summary>
	internal class DomainManager
		: Implementation.Manager.DomainManager0Z
		, IDomainManager
		{
		/// <summary>
		/// Gets the domain converter.
		/// </summary>
		protected IDomainConverter DomainConverter => ObjectFactory.GetService<IDomainConverter>();

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DomainManager" /> class.
		/// </summary>
		/// <param name="et">The execution target.</param>
		public DomainManager(IExecutionTarget et)
			: base(et)
			{
			}

		#endregion Constructor

		#region IStereoType implementation

		/// <summary>
		/// Returns the classifying <see cref="IStereoType"/> {kind} for this object.
		/// </summary>
		/// <returns></returns>
		public override StereoType GetKind()
			{
			return new DomainManagerStereoType();
			}

		#endregion IStereoType implementation

		#region IDomainManager implementation

		/// <summary>
		/// Returns the status of the instantiated domain handles.
		/// </summary>
		/// <param name="ec"> Execution context used to convert the handles.</param>
		/// <returns>A domain status result collection with an entry for each existing domain handle.</returns>
		public override DomainStatusResultCollection GetDomainCollection(IExecutionContext ec)
			{
			// Reading the handle list goes through the event queue so it is consistent with loads
			// and removals running on the state machine.
			var evt = QueueEvent(new GetDomainStatusEvent());
			// Blocks until the event is processed and rethrows any failure it recorded; it must
			// not be called from inside event processing or it waits on itself.
			var res	= evt.WaitAndValidate();
			var col	= new DomainStatusResultCollection();

			// Each handle is converted with the caller's context; no handles gives an empty array,
			// not null.
			col.Items = res.Results.Select(u => DomainConverter.ConvertHandleToStatusResult(ec, u)).ToArray();
			return col;
			}

		#endregion IDomainManager implementation
		}
	}
