namespace QUASADEX.Language.Abstract
{
    /// <summary>
    /// A value given in protected form, such as a protected file or string.
    /// </summary>
    public interface IProtectedValue
    {
    }
}
