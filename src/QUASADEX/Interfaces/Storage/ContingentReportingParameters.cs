
/*
 * Pairs a dynamic manifest with a credential handle for contingent reporting.
 */
namespace QUASADEX.Interfaces.Storage 
{
  public class ContingentReportingParameters
  {
    public dynamic Manifest;
    public IPrincipalHandle Credential;
  }  
}
