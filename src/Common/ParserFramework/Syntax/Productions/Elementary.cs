namespace Common.ParserFramework.Syntax.Productions
{
	/// <summary>
	/// Provides the infrastructure for elementary productions.
	/// </summary>
	abstract class Elementary : Production
	{
	}
}
