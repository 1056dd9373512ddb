/*
 * Holds a single ProgramFilter string. It is listed in the common component type set.
 */
namespace MIF.Data
{
	public class MIAdapterParameters
	{
		public string ProgramFilter;
	}
}
