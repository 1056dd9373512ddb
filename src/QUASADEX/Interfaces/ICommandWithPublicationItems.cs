/*
 * Exposes a list of untyped items together with an AddItem method that takes one item argument.
 */
using System.Collections.Generic;

namespace QUASADEX.Interfaces
{
    public interface ICommandWithPublicationItems
    {
        #region Members

        List<object> Items { get; }

        void AddItem(object argument);

        #endregion
    }
}
