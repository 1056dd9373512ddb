using Common;

namespace QUASADEX.Commands.Deployment
{
	/// <summary>
	/// A package name element holds a single string.
	/// </summary>
	[SyntaxSpecification(@"
        general-string . Name = $ .
    ")]
	public class PackageNameElement : PackageElement
	{
		/// <summary>
		/// The name of this package.
		/// </summary>
		public string Name;
	}
}
