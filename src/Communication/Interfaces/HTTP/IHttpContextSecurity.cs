/*
 * Declares an object that exposes an untyped security context for an HTTP context.
 */
using System.Web;

namespace Communication.Interfaces.HTTP
{
	public interface IHttpContextSecurity
	{
		object SecurityContext { get; }
	}
}
