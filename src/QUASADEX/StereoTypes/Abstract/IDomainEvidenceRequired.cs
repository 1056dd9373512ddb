namespace QUASADEX.StereoTypes.Abstract
{
    /// <summary>
    /// A stereotype of an intent that requires evidence of a domain.
    /// </summary>
    public interface IDomainEvidenceRequired
    {
    }
}
