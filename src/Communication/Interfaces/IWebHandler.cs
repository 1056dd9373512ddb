/*
 * Declares the settable path prefix that the web handler interfaces build on.
 */
namespace Communication.Interfaces
{
	public interface IWebHandler
	{
		string			Prefix			{ get; set; }
	}
}
