namespace DORLERIA.Security.Groups
{
  /// <summary>
  /// This predicate specifies the trust processing that must be done when a group-certificate 
  /// is encountered during the exchange of manifests.
  /// </summary>
  internal enum GroupCertificateAction
  {
    Unspecified = 0, 
    Unchanged = 1, 
    Publish = 2, 
    Conceal = 3
  }
}
// EOF
