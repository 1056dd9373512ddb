/*
 * Abstract publication element holding an item list that subclasses append to through AddItem.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Publication.Abstract
{
    public abstract class PublicationCollectionElement : PublicationElement
    {
        public List<object> Items = new List<object>();

        protected void AddItem(object item)
        {
            Items.Add(item);
        }
    }
}
