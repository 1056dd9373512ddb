/*
 * Base for monitoring viewer operations. A caller sets Request and calls Start, which awaits the
 * subclass's Run. A subclass reports its outcome through SetComplete, which stores Error and
 * raises Completed. Results is a list created empty at construction for the operation's output
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Common;

using System.Security.Cryptography.X509Certificates;

using Interface = CUBE4744.Monitoring.Data;

namespace CUBE4744.Monitoring.Abstract
{
	internal abstract class ViewerOperation
	{
		public X509Certificate2	Credential { get; }
		public Exception Error { get; private set; }
		/// <summary>
		/// Read on each access from the manager's static Instance, so all operations share that one
		/// manager.
		/// </summary>
		public CUBE4744ContingentManager ContingentManager { get => CUBE4744ContingentManager.Instance; }
		public Data.ViewerRequest Request{get;set;}
		public List<Object> Results { get; }
		public event EventHandler Completed;

		public ViewerOperation()
		{
			this.Results = new List<object>();
		}

		public override String ToString() => this.GetType().Name;

		/// <summary>
		/// Logs only when condition is true. The header pads the operation's type name, taken from
		/// ToString, to 30 characters.
		/// </summary>
		protected void Trace(bool condition, string message, params object[] data)
		{
			if (condition)
			{
				Log.CreateDebug()
					.WithHeader("[{0,-30}] {1}",this,message)
					.WithData(data)
					.Submit();
			}
		}

		public async Task Start()
		{
			await this.Run();
		}

		protected abstract Task Run();

		/// <summary>
		/// Error is set before Completed fires, so handlers can read it. Passing null leaves Error
		/// null.
		/// </summary>
		protected void SetComplete(Exception error)
		{
			this.Error = error;
			this.Completed?.Invoke(this, null);
		}

		/// <summary>
		/// IsSimulator is true exactly when the manifest has a simulator configuration, and Actions
		/// is fixed to "Properties". IsRunning and IsConnected keep their default false. A null
		/// Manifest makes this throw.
		/// </summary>
		protected Interface.ContingentStatusResult ConvertToStatusResult(IContingentEntry entry)
		{
			var cr = new Data.ContingentStatusResult
			{
				ContingentName = entry.ContingentName,
				IsSimulator = (entry.Manifest.SimulatorConfiguration != null),
				DisplayName = entry.Manifest.DisplayName,
				Actions = "Properties"
			};
			return cr;
		}
	}
}
