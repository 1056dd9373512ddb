/*
 * Validation event arguments that add the constraint set, which a handler may inspect or replace.
 */
using Security.ECIC.Elements;
using System.Collections.Generic;

namespace Security.ECIC
{
    public class ECICValidationEventArgs : ValidationEventArgs
    {
        public IEnumerable<Constraint> Constraints;
    }
}
