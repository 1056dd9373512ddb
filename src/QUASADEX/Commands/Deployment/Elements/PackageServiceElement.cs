/*
 * Describes a service in a package: the label is required, while TITLE and PARAMETERS may follow
 * in any order and leave their fields null when absent.
 */
using Common;
using System;

namespace QUASADEX.Commands.Deployment.Elements
{
	using System.Xml.Serialization;

	[SyntaxSpecification(@"
        LabelSyntax . ServiceName = $ .
        {
            TITLE LabelSyntax . ServiceTitle = $ .
        |
            PARAMETERS ProgramParameterExpression . Arguments = $ .
        }
    ")]
	public class PackageServiceElement : PackageElement
	{
		public Object ServiceName;
		public Object ServiceTitle;
		public ProgramParameterExpression Arguments;
	}
}
