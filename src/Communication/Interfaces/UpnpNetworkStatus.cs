namespace Communication.Interfaces
{
  using Common;

  /// <summary>
  /// Rendered to HTML by the converter named in this attribute, so that name must match a
  /// registered converter.
  /// </summary>
  [HtmlConverterBinding("NetworkStatusToHtmlConverter")]
  public class UpnpNetworkStatus
  {
    /// <summary>
    /// Services that are discovered on the network
    /// </summary>
    public UpnpServiceDescriptor[] DiscoveredServices;

    /// <summary>
    /// Services that are published
    /// </summary>
    public UpnpServiceDescriptor[] PublishedServices;
  }
}
