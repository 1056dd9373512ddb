/*
 * Carries an action, a content type and raw content bytes.
 */
namespace DORLERIA.Security.Data
{
  using System;

  public class SubscriptionParameters
  {
    public string Action;
    
    public string ContentType;

    public byte[] Content;
  }
}
