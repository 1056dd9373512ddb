/*
 * Names the package that install, load and mount commands work on, by reference, identifier,
 * producing command or file, plus an optional automatic update mode.
 */
namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Commands.Catalog;
	using Common;

	[SyntaxSpecification(
	@"
        (
            PackageReference . Package = $ .
        |
            identifier-with-suffix . Package = Translate($) .
        |
            FROM ICommandWithPackageResult . Package = $ .
        |
            FILE NamespacePathSpecifier . Package = $ .
        )
        {
            UPDATE AUTO . SetAutomaticUpdateMode() .
        }
    ")]
	public class PackageParameters
	{
		public object Package;
		public object UpdateMode;
		public PackageParameters()
		{
		}
		public PackageParameters(object package)
		{
			Package = package;
		}
		/// <summary>
		/// Stores a fresh AutomaticPackageUpdateMode on each UPDATE AUTO clause; without one,
		/// UpdateMode stays null.
		/// </summary>
		void SetAutomaticUpdateMode()
		{
			UpdateMode = new AutomaticPackageUpdateMode();
		}
	}
}
