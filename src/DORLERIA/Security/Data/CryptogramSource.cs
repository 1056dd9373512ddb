/*
 * Pairs a content key with a list of location strings.
 */
namespace DORLERIA.Security.Data
{
  using System.Collections.Generic;

  public class CryptogramSource
  {
    public byte[] ContentKey;

    public List<string> Locations;
  }
}
