/*
 * Entity tag leaf taken from the token between square brackets.
 */
namespace Communication.Server.DAV.Conditions.Elements;

using Common;
using Common.Tokens;

public class EntityTag: SimpleConditionListElement
{
    public string Value { get; private set; }

    internal EntityTag(Token token)
    {
        Value = token.Value;
    }

    /// <summary>
    /// Inner quotes are doubled, so a value a"b displays as ["a""b"].
    /// </summary>
    public override string ToString() => "[\"" + Value.Replace("\"", "\"\"") + "\"]";
}
