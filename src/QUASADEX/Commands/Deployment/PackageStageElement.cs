/*
 * Wraps one of three member-less stage types in an element whose Stage field the grammar fills.
 */
using Common;

namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Attributes;

	public abstract class PackageStage
	{
	}


	[SyntaxSpecification]
	[SerializationSyntax(SyntaxIdentifier.SourceStage)]
	public class SourceStage : PackageStage
	{
	}

	[SyntaxSpecification]
	[SerializationSyntax(SyntaxIdentifier.UserStage)]
	public class UserStage : PackageStage
	{
	}

	[SyntaxSpecification]
	public class LocalStage : PackageStage
	{
	}

	[SyntaxSpecification(@"
        PackageStage . Stage = $ .
    ")]
	[SerializationSyntax(SyntaxIdentifier.PackageStageElement)]
	public class PackageStageElement : PackageElement
	{
		/// <summary>
		/// Set from whichever stage subclass the parsed text names.
		/// </summary>
		[SerializationSyntax(1)]
		public PackageStage Stage;
	}

}
