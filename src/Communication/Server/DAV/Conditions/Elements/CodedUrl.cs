/*
 * Accumulates the text of a coded URL as tokens are reduced. The builder methods change this
 * instance and return it, so reduction rules can chain them.
 */
namespace Communication.Server.DAV.Conditions.Elements;

using Common.Tokens;

public class CodedURL
{
    private string _text;

    public string Key => _text;

    internal CodedURL(Token token)
    {
        _text = token.Value;
    }

    internal CodedURL(string key)
    {
        _text = key;
    }

    public override string ToString() => _text;

    /// <summary>
    /// Appends the token value in place; the same instance goes back on the stack.
    /// </summary>
    internal CodedURL Extend(Token token)
    {
        _text += token.Value;
        return this;
    }

    internal CodedURL Prepend(Token token)
    {
        _text = token.Value + _text;
        return this;
    }
}
