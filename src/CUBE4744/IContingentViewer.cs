/*
 * Contract for a viewer tied to one contingent entry that lists its nodes and opens content
 * readers by name and optional format.
 */
using System.Threading.Tasks;

using CUBE4744.Monitoring;
using CUBE4744.Monitoring.Data;
using CUBE4744.Monitoring.Abstract;

namespace CUBE4744
{
	public interface IContingentViewer
	{
		IContingentEntry Entry { get; }

		Task<ContingentNodeCollection> GetContingentNodes();
		Task<IContentReader> GetContentReader(string name, string format = null);
	}
}
