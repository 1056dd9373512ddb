/*
 * Pairs a protection method with a content key and key source; the parameterless constructor
 * leaves Method at its enum default.
 */
namespace DORLERIA.Streams.Data
{
  public class ProtectionParameters
  {
    public ProtectionParameters()
    {
    }

    public ProtectionParameters(ProtectionMethod method)
    {
      Method = method;
    }

    public ProtectionMethod Method;

    public byte[] ContentKey;

    public object KeySource;
  }
}
