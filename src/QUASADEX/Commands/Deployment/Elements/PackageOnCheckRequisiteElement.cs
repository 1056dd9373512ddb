/*
 * Declares an event element whose required braced command sequence fills Command.
 */
using Common;

namespace QUASADEX.Commands.Deployment.Elements
{
	[SyntaxSpecification(@"
        '{' 
            CommandSequence . Command = $ . 
        '}'
    ")]
	public class PackageOnCheckRequisiteElement : PackageEventElement
	{
	}

}
