/*
 * The syntax fills Container either from a translated identifier or from a number through
 * MakeLong. Path is set only in code.
 */
namespace QUASADEX.Commands.Console
{
    [Common.SyntaxSpecificationAttribute(@"
        (
            identifier-with-suffix . Container = Translate($) .
        |
            number . Container = MakeLong($) .
        )
    ")]
	public class ConsoleNavigateCommand : QUASADEX.Commands.Console.ConsoleCommand
	{
		public object Container;

		public string[] Path;
	}
}
