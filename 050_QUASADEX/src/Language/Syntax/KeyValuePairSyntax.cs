namespace QUASADEX.Language.Syntax
{
    /// <summary>
    /// A key and its value.
    /// </summary>
    public class KeyValuePairSyntax
    {
    }
}
