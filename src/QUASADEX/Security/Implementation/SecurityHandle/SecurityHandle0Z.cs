/*
 * Abstract layer over the participants layer; it adds only a constructor that forwards the
 * execution target and leaves the state machine as it is.
 */
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Security.Implementation.SecurityHandle
{
	internal abstract class SecurityHandle0Z : SecurityHandle02Participants
	{
		//=====================================================  EVENT CONTROL

		#region Constructors
		protected SecurityHandle0Z(IExecutionTarget et) : base(et)
		{}
		#endregion
	}
}
