namespace Common.Tokens
{
    /// <summary>
    /// A token that names an asset: an identifier or a variable.
    /// </summary>
    public abstract class Asset : GeneralString
    {
        protected Asset(string value)
            : base(value)
        {
        }
    }
}
