/*
 * Closes the key-store supervisor chain as an abstract class that adds only a constructor passing
 * the execution target to the validation layer.
 */
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Configuration;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Security.Abstract;
using QUASADEX.Security.Implementation.SecurityHandle;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Passwords;
using Common;

namespace QUASADEX.Security.Implementation.Supervisor
{
	/// <summary>
	/// Because it is abstract, it must be subclassed; the location, parameter and caller-trust
	/// checks come unchanged from the validation layer.
	/// </summary>
	internal abstract class KeyStoreSupervisor0Z : KeyStoreSupervisor03Validation
	{
		//=====================================================  ACCESS

		#region Constructors
		public KeyStoreSupervisor0Z(IExecutionTarget et) : base(et)
		{
		}
		#endregion
	}
}
