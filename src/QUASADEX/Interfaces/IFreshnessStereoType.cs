namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A stereotype that tells how fresh the status of a certificate is.
    /// </summary>
    public interface IFreshnessStereoType
    {
    }
}
