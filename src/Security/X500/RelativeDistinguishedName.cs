using System.Collections.Generic;

namespace Security.X500
{
    // a distinguished name is a list of relative distinguished names per ISO9594.
    // each relative distinguished name is a list of attributes.
    public class RelativeDistinguishedName : List<AttributeTypeAndValue>
    {
        /// <summary>
        /// Starts empty; attributes are added as list items, and their order in the list is kept.
        /// </summary>
        public RelativeDistinguishedName () : base ()
        { 
        }
    }
}
