/*
 * Carries an integer disposition with optional returned content bytes.
 */
namespace DORLERIA.Security.Data
{
  public class SubscriptionResult
  {
    public int Disposition;
    public byte[] Content;
  }
}
