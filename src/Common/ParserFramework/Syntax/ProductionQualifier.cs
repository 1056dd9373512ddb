/*
 * Lists the qualifiers a production can carry: None, AllowSuffix or PrefixOnly.
 */
namespace Common.ParserFramework.Syntax {
	public enum ProductionQualifier {
		None,
		AllowSuffix,
		PrefixOnly
	}
}
