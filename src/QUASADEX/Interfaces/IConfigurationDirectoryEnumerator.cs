/*
 * Fluent builder for walking configuration namespaces: register handlers keyed by file-name
 * regular expressions, choose whether to recurse to ancestors, then call Enumerate with a starting
 * namespace handle.
 */
using System;

using System.Text.RegularExpressions;

using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    [Common.ObjectFactory]

    public interface IConfigurationDirectoryEnumerator
    {
        #region Members

        /// <summary>
        /// Returns the enumerator type, so setup calls can be chained before Enumerate.
        /// </summary>
        IConfigurationDirectoryEnumerator
        WithHandler(Regex filename, Action<INamespaceHandle> handler);

        bool RecurseToAncestors { get; }
        IConfigurationDirectoryEnumerator WithRecurseToAncestors(bool recurse);

        void Enumerate(INamespaceHandle argument);

        #endregion
    }
}
