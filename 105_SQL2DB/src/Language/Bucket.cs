namespace SQL2DB.Language;

/// <summary>
/// Base of the statement's parts (expressions, conditions, plan steps). A part that needs
/// variables of its own allocates them by overriding AllocateVariables and calling the base.
/// </summary>
public abstract class Bucket
{
	public virtual void AllocateVariables(StatementContext context)
	{
	}
}
