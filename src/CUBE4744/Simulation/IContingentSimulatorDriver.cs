/*
 * Contract for a simulator driver: it is named after a contingent, exposes its end points, takes
 * name-value parameters and is started or stopped asynchronously.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace CUBE4744.Simulation
{
	public interface IContingentSimulatorDriver
	{
		string ContingentName { get; set; }
		IList<Object> EndPoints { get; }

		void SetParameters(NameValueCollection parameters);
		Task Start();
		Task Stop();
	}
}
