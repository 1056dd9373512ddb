/*
 * Declares getting a StreamLocator from a namespace handle delegate and a user agent. It also
 * produces resource elements for package names on an execution target and maps a path string to a
 * NamespacePathSpecifier.
 */
using System;
using System.Collections.Generic;

using DORLERIA;

using QUASADEX.Commands;
using QUASADEX.Commands.Namespace;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface ITrampolineReferenceConverter
    {
        StreamLocator GetButterfly(Func<INamespaceHandle> source, String useragent);

        IEnumerable<ResourceElement> ProcessAcquire(IExecutionTarget et, IEnumerable<String> packagenames);

        NamespacePathSpecifier GetContent(String hpath);
    }
}
