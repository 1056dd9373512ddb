/*
 * Adds only a constructor that passes the execution target on to the state layer.
 */
using Security.Interfaces;

namespace QUASADEX.Security.Implementation.SecurityHandle
{
	internal abstract class SecurityHandle02Participants : SecurityHandle01State
	{
		//=====================================================  PARTICIPANTS

		#region Constructors
		protected SecurityHandle02Participants(IExecutionTarget et) : base(et)
		{

		}
		#endregion
	}
}
