/*
 * Registration data: a service identifier, keywords, an identity and the offered services.
 */
namespace QUASADEX.Interfaces.Routing
{
  using Commands;
  using Commands.Catalog;

  public class RouterRegistrationParameters
  {
    public string ServiceIdentifier;
    public IQualifier Keywords;
    public IPrincipalHandle Identity;
    public ServiceSpecifier[] Services;
  }
}
