using System;
using Common;
using MIF.Data.Attributes;

namespace Communication.Interfaces.HTTP.MIF
{
	/// <summary>
	/// Management instrumentation object storage for a single HTTP server instance.
	/// </summary>

	public class HttpServerMI
	{
		public string				Key;
		public string				EndPoint;
		public bool					Running;
		public int					ConnectionCount;
		public DateTime				StartTime;
		public string				Implementation;
	}
}
