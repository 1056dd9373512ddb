/*
 * Error details that nest through InnerErrors. MIErrorConverter leaves InnerErrors null for leaf
 * errors.
 */
using System.Collections.Generic;

namespace MIF.Data
{
	public class MIErrorInfo
	{
		public string Message;
		public string TypeName;
		public string StackTrace;
		public List<MIErrorInfo> InnerErrors;
	}
}
