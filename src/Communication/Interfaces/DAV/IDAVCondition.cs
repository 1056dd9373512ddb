/*
 * Exposes the lock tokens that a request condition names.
 */
using System.Collections.Generic;
using Communication.Server.DAV;
using Communication.Server.DAV.Data;

namespace Communication.Interfaces.DAV
{
	public interface IDAVCondition
	{
		IEnumerable<string> GetLockTokens();
	}
}
