namespace BRIVOTEC.Security.Data
{
  /// <summary>
  /// M4763-28: authentication data needed for credential selection and validation.
  /// </summary>
  public class CredentialSelectionParameters
  {
    /// <summary>
    /// Any field may be left null; this class enforces no combination.
    /// </summary>
    public string KeyIdentifier;
    public string CertificateHash;

    public string QualifiedName;
    public string NetworkName;
  }
}
