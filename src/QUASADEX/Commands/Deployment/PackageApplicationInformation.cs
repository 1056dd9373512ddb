namespace QUASADEX.Commands.Deployment
{

	/// <summary>
	/// This holds descriptive metadata only, and none of its fields is checked here.
	/// </summary>
	public class PackageApplicationInformation
	{
		/// <summary>
		/// RelativeURI is kept as a plain string, not as a parsed URI.
		/// </summary>
		public string RelativeURI;
		/// <summary>
		/// This is the title of the package.
		/// </summary>
		public string Title;
		/// <summary>
		/// This is a plain text description for publishing purposes.
		/// </summary>
		public string Description;
		/// <summary>
		/// This is a URL to an icon that can represent this package.
		/// </summary>
		public string Icon;
	}
}
