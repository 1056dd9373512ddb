using System;
using System.Collections.Generic;
using Communication.Server.DAV.Actions;

namespace Communication.Server.DAV
{
    /// <summary>
    /// The DAV method actions; each type name is "DAV_" followed by its method.
    /// </summary>
    internal class DAVActionTypeSet
    {
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(DAV_COPY);
            yield return typeof(DAV_DELETE);
            yield return typeof(DAV_GET);
            yield return typeof(DAV_HEAD);
            yield return typeof(DAV_LOCK);
            yield return typeof(DAV_MKCOL);
            yield return typeof(DAV_MOVE);
            yield return typeof(DAV_OPTIONS);
            yield return typeof(DAV_PROPFIND);
            yield return typeof(DAV_PROPPATCH);
            yield return typeof(DAV_PUT);
            yield return typeof(DAV_UNLOCK);
        }
    }
}
