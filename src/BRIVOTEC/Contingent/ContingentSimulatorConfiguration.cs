/*
 * Settings for launching a simulator process: directory, executable, arguments, type reference and
 * named parameters.
 */
using System.Collections.Specialized;

namespace BRIVOTEC.Contingent
{
	public class ContingentSimulatorConfiguration
	{
		public string WorkingDirectory;

		public string Executable;

		public string RuntimeTypeReference;

		public string Arguments;

		public NameValueCollection Parameters;
	}
}
