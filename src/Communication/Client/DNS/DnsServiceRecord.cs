/*
 * Plain SRV data: priority, weight, port and target host, copied from an answer.
 */
namespace Communication.Client.DNS
{
  /// <summary>Represents an SRV record.</summary>
  public class DnsServiceRecord
  {
    public int Priority;
    public int Weight;
    public int Port;
    public string Target;
  }
}
