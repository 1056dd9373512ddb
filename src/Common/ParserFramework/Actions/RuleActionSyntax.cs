/*
 * Base of all rule-action syntax nodes. By default ToString reports the runtime class name, for
 * example Call.
 */
namespace Common.ParserFramework.Actions {
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1812")]
	internal abstract class RuleActionSyntax {
		public override string ToString() => GetType().Name;
	}
}
