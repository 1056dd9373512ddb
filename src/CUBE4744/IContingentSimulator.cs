/*
 * Contract for a contingent simulator that is configured through a manifest and started or stopped
 * asynchronously.
 */
using System.Threading.Tasks;

using BRIVOTEC.Network;
using BRIVOTEC.Contingent;

namespace CUBE4744
{
	public interface IContingentSimulator
	{
		IContingentManifest Manifest {get;set;}
		Task Start();
		Task Stop();
	}
}
