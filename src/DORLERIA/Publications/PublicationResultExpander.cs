using System.Collections.Generic;
using System.Linq;
using DORLERIA.Publications.Data;

namespace DORLERIA.Publications
   {
   public class PublicationResultExpander
      {
      /// <summary>
      /// Get a collection of change set buckets from a publication result.
      /// </summary>
      /// <param name="prlist">A list or set of publication results.</param>
      /// <returns>The buckets of each publication result from the collection.</returns>
      public static IEnumerable<PublicationResultBucket>
         GetBuckets(IEnumerable<PublicationResult> prlist)
         {
         // Produces one bucket per binding of each result, in order; a result without bindings
         // produces none.
         return from pr in prlist
                from b in pr.Bindings
                select new PublicationResultBucket(b, pr);
         }
      }
   }
