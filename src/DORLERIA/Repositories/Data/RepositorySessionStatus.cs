/*
 * Holds a snapshot of a repository session's connection, identity, quota and server details as
 * public fields, with one access check derived from GeneralAccess.
 */
namespace DORLERIA.Repositories.Data
{
  using System;
  using System.Collections.Generic;

  public class RepositorySessionStatus
  {
    public long ActiveQuota;

    public long AssertedQuota;

    public string DisplayName;
    
    public Exception Error;
    
    public string HostName;

    public bool IsConnected;

    public string Location;
    
    public string CanonicalLocation;
    
    public string Owner;
    
    public string SessionIdentifier;

    public byte[] StorageKey;

    public string UserName;

    public byte[] Certificate;

    public string ManifestStatus;

    public bool IsManifestAvailable;

    public string GeneralAccess;

    public decimal BSUsed;

    public decimal BSPurchased;

    public string Implementation;
    
    public string ServerVersion;
    
    public bool AcceptsClientCertificates;
    
    public string AuthenticationMethod;
    
    public DateTime ServerTimestamp;

    public List<string> RepositoryServices;

    public string EndpointProtocol;

    public List<string> EndpointLocations;

    public string SelectedLocation;

    public bool IsDistributed;

    /// <summary>
    /// Only the exact, case-sensitive values Write and Owner allow writing; null or any other text
    /// gives false.
    /// </summary>
    public bool CanWrite()
    {
      switch (GeneralAccess)
      {
        case "Write":
        case "Owner":

          return true;

        default:

          return false;
      }
    }
  }
}
