/*
 * Declares the install event element, setting Condition from CONDITION and Command from a braced
 * sequence, in any order.
 */
using Common;

namespace QUASADEX.Commands.Deployment.Elements
{

	[SyntaxSpecification(@"
        {
            CONDITION IConditionSyntax . Condition = $ .
        |
            '{' 
                CommandSequence . Command = $ . 
            '}'
        }
    ")]
	public class PackageOnInstallElement : PackageEventElement, IPackageInstallationElement
	{
	}

}
