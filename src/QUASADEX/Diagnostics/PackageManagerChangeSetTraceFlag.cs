namespace QUASADEX.Diagnostics
{
	/// <summary>
	/// Declares one empty marker class that does not derive from PackageTraceFlag.
	/// </summary>
	public class PackageManagerChangeSetTraceFlag
	{
		public PackageManagerChangeSetTraceFlag()
		{
		}
	}
}
