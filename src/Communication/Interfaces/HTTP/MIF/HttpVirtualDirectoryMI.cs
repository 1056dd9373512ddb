using Common;
using MIF.Data.Attributes;

namespace Communication.Interfaces.HTTP.MIF
{
	/// <summary>
	/// Management instrumentation object storage for a single HTTP handler.
	/// </summary>

	public class HttpVirtualDirectoryMI
	{
		public string				Path;
		[MIColumnHidden]
		public string				HandlerTypeReference;
		public string				HandlerTypeName;
	}
}
