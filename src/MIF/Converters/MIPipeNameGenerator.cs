/*
 * Builds a pipe name from "mif", the manager's domain ID and a process id. OfType drops a null
 * domain ID.
 */
using System.Linq;
using Common;

namespace MIF.Converters
{
	public class MIPipeNameGenerator
	{
		public static string GetPipeName(int processid)
		{
			return new[] {"mif", MIManager.Instance.ManagementDomainID, processid.ToString()}
				.OfType<string>()
				.ToSeparatorList("-");
		}
	}
}
