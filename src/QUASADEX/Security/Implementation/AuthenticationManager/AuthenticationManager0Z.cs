

/*
 * Closes the chain of layered bases; it only passes the execution target down.
 */
namespace QUASADEX.Security.Implementation.AuthenticationManager
{
	internal abstract class AuthenticationManager0Z : AuthenticationManager07Methods
	// ============================================================================
	{
		protected AuthenticationManager0Z(IExecutionTarget et)
			: base(et)
		{
		}
	}
}
