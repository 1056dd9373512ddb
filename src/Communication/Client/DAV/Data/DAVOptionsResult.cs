/*
 * Carries a support flag and an array of feature strings as public fields.
 */
namespace Communication.Client.DAV.Data
{
	public class DAVOptionsResult
	{
		public bool IsSupported;
		public string[] SupportedFeatures;
	}
}
