/*
 * Marks syntax nodes that stand as statements rather than expressions.
 */
namespace Common.ParserFramework.Actions {
	internal abstract class Statement : RuleActionSyntax {
	}
}
