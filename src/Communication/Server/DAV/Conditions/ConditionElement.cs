/*
 * Root of the condition tree node types; both text forms fall back to the concrete type name.
 */
namespace Communication.Server.DAV.Conditions;

public abstract class ConditionElement
{
    public override string ToString() => GetType().Name;

    public virtual string ToDebugString(int depth = 0) =>
        "[" + GetType().Name + "]";
}
