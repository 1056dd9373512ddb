/*
 * State token leaf wrapping the coded URL read between angle brackets.
 */
namespace Communication.Server.DAV.Conditions.Elements;

public class StateToken: SimpleConditionListElement
{
    public CodedURL Value { get; private set; }

    public StateToken(CodedURL curl)
    {
        Value = curl;
    }

    internal StateToken(string key)
    {
        Value = new CodedURL(key);
    }

    /// <summary>
    /// Shows the URL in angle brackets, indented by depth, instead of the base type-name form.
    /// </summary>
    public override string ToDebugString(int depth = 0) =>
        new string(' ', depth) + "<" + Value?.ToString() + ">";
}
