/*
 * Carries two plain boolean option flags as public fields, both false unless set.
 */
using Common;

namespace DORLERIA.Security
{
  public class ChainOptions
  {
    public bool IgnoreCertStore;
    public bool NoCache;
  }
}
