/*
 * The grammar takes one identifier-with-suffix, translates it and stores it in Argument.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Workspace.Conditions;

[SyntaxSpecification( $@"
        identifier-with-suffix . Argument = Translate($) .
    ")]
public class WorkspaceItemHasSelectableItemsCondition
  : WorkspaceItemCondition
{
	public object Argument;
}
