/*
 * Carries a domain name together with its trust list and manifest records.
 */
using QUASADEX.Commands.Identity;

namespace QUASADEX.Interfaces.Identity
{
  public class DomainLoadParameters
  {
    public DomainSpecifier Name;

    public IReadOnlyPublicationRecord TrustList;
    public IReadOnlyPublicationRecord Manifest;
  }
}
