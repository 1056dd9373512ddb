/*
 * Carries digests and a dynamic template specifier for a rating agent.
 */
using System.Collections.Generic;

namespace QUASADEX.Interfaces
{
  public class RatingAgentParameters
  {
    public IEnumerable<byte[]> Digests;
    public dynamic TemplateSpecifier;
  }
}
