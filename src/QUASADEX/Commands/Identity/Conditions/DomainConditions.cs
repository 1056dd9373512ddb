namespace QUASADEX.Commands.Identity.Conditions
{
    /// <summary>
    /// Condition met when the domain manifest is available
    /// </summary>
    public sealed class DomainManifestAvailableCondition : DomainCondition
    {
    }

    /// <summary>
    /// Condition met when the domain is ready
    /// </summary>
    public class DomainReadyCondition : DomainCondition
    {
    }

    /// <summary>
    /// Condition met when the domain trust is available
    /// </summary>
    public sealed class DomainTrustAvailableCondition : DomainCondition
    {
    }
}
