namespace Communication.Interfaces
{
  using Common;

  /// <summary>
  /// One SSDP service entry; each field holds the raw value of the header of the same name.
  /// </summary>
  public class UpnpServiceDescriptor
  {
    /// <summary>
    /// Search target
    /// </summary>
    public string ST;

    /// <summary>
    /// Unique Service Name
    /// Identifier for a particular service instance, for example, 
    /// uuid:Upnp-ScheduledRecording-1_0-38393745 .
    /// Control Point can have multiple copies of the service running 
    /// and used by different modules or applications.
    /// </summary>
    public string USN;

    /// <summary>
    /// LOCATION: URL for UPnP description for root device
    /// </summary>
    public string Location;

    /// <summary>
    /// SERVER: concatenation of OS name, OS version, 
    ///   UPnP/1.0, product name, and product version
    /// </summary>
    public string Server;
  }
}
