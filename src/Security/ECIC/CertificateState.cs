namespace Security.ECIC
{
    /// <summary>
    /// Certificate state is a tag.
    /// </summary>
    public abstract class CertificateState
    {
        /// <summary>
        /// States are pure tags; behavior comes from checking the type and marker interfaces.
        /// </summary>
        protected CertificateState()
        {
        }
    }
}
