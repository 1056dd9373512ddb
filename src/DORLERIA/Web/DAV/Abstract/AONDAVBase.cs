/*
 * Base class for DAV helpers: each instance is named by its runtime type, and it writes optional
 * debug log entries.
 */
using System.Diagnostics;

using DORLERIA.Repositories;

using Common;

namespace DORLERIA.Web.DAV.Abstract {
	public abstract class AONDAVBase {


		public override string
		ToString() => GetType().Name ;

		/// <summary>
		/// When condition is false no log entry is built; otherwise the header pads the instance
		/// name to 30 characters.
		/// </summary>
		protected void Trace(bool condition, string message, params object[] data) {
			if (condition) {
				Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message)
				.WithData(data).Submit() ;
			}
		}
	}
}
