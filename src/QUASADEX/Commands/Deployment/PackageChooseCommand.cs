/*
 * Selects a package by purpose, reading an application prototype into Purpose.
 */
using QUASADEX;
using QUASADEX.Commands.Catalog;
using Common;


namespace QUASADEX.Commands.Deployment
{
	[SyntaxSpecification(@"
        ApplicationPrototype . Purpose = $ .
    ")]
	public class PackageChooseCommand : PackageCommand
	{
		public StereoType Purpose;
	}
}
