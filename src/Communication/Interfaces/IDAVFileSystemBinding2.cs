/*
 * Extends the binding with members that produce XML for PROPFIND, PROPPATCH and lock discovery, an
 * awaitable lock and stream-based reading. PROPFIND and PROPPATCH take their XML path only when
 * the binding implements this interface.
 */
using System;
using System.IO;

using Communication.Interfaces.DAV;
using Communication.Server.DAV;
using Communication.Server.DAV.Data;
using System.Threading.Tasks;

namespace Communication.Interfaces
{
	public interface IDAVFileSystemBinding2 : IDAVFileSystemBinding
	{
        DAVXmlDocument PropFind(IDAVObject info, DAVPropFindParameters argument);
        DAVXmlDocument PropPatch(IDAVObject info, DAVPropPatchParameters argument);

        /// <summary>
        /// LOCK calls this without a token, so the default of null applies.
        /// </summary>
        DAVXmlDocument LockDiscovery(IDAVObject info, string tokenaffected = null);
        Task<DAVLockToken> LockAsync(IDAVObject info, DAVLockSpec spec, TimeSpan? timeout = null);

        Task<int> ReadContent(IDAVObject info, Stream destination);
    }
}
