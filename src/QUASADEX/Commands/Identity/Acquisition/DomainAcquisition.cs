using QUASADEX.Attributes;

namespace QUASADEX.Commands.Identity.Acquisition
{
    /// <summary>
    /// Request for acquiring a domain
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.DomainAcquisitionRequest)]
    public class DomainAcquisitionRequest
    {
        /// <summary>
        /// Domain to acquire
        /// </summary>
        [SerializationSyntax(1)]
        public string Domain;
    }

    /// <summary>
    /// Response to a domain acquisition request
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.DomainAcquisitionResponse)]
    public class DomainAcquisitionResponse
    {
        /// <summary>
        /// Whether the domain exists
        /// </summary>
        [SerializationSyntax(1)]
        public bool DomainExists;
    }
}
