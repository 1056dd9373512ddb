/*
 * Declares opening namespace handles at the root, from a System.Uri, or relative to a container
 * along an optional path that defaults to null.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Commands.Namespace;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface INamespaceHandleFactory
    {
        INamespaceHandle OpenRoot();

        INamespaceHandle OpenRelative(INamespaceHandle container, IEnumerable<String> path = null);

        INamespaceHandle OpenURI(Uri uri);
    }
}
