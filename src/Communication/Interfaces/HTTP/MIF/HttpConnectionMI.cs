using System;
using Common;
using MIF.Data.Attributes;

namespace Communication.Interfaces.HTTP.MIF
{
	/// <summary>
	/// Management instrumentation object storage for a single HTTP connection.
	/// </summary>

	public class HttpConnectionMI
	{
		public string				RemoteEndPoint;
		public string				LocalEndPoint;
		[ColumnDescriptor("date-time")]
		public DateTime				StartTime;
		public long					BytesReceived;
		public long					BytesSent;
		public string				Application;
		public bool					IsSecure;
	}
}
