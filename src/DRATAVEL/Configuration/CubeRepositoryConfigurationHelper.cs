using Common;

namespace DRATAVEL.Configuration
{
	/// <summary>
	/// Reads the host's configuration file, whose appSettings entries (&lt;add key="HostName"
	/// value="..."/&gt;) set the data members of <see cref="CUBEConfigurationParameters"/>.
	/// </summary>
	public static class CubeRepositoryConfigurationHelper
	{
		/// <exception cref="System.IO.FileNotFoundException">When a required file is missing.</exception>
		public static CUBEConfigurationParameters LoadConfigurationParameters(string filename, bool required)
		{
			var result = new CUBEConfigurationParameters();
			ConfigurationHelper.LoadAppSettings(filename, !required).ApplyTo(result);
			return result;
		}
	}
}
