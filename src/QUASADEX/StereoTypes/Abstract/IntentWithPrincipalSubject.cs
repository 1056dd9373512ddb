namespace QUASADEX.StereoTypes.Abstract
{
    /// <summary>
    /// An intent whose subject is a principal.
    /// </summary>
    public interface IntentWithPrincipalSubject
    {
    }
}
