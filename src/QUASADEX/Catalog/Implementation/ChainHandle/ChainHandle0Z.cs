/*
 * Top of the layer stack; it adds only a constructor.
 */
using QUASADEX.Handles;

namespace QUASADEX.Catalog.Implementation.ChainHandle
{
   abstract class ChainHandle0Z : ChainHandle05Open
   {
      public ChainHandle0Z(IExecutionTarget target) : base(target)
      {
      }
   }
}
