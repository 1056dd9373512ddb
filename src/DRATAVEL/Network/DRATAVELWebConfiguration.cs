/*
 * Plain field holder for a host's connection string, local directories, certificate, repository
 * location and backup media URL, with an accepted version range of 2.0.0 through 2.0.9999.
 */
using System;
using Security.Context;
using Common;

namespace DRATAVEL.Network
{
	/// <summary>
	/// Configuration information for a host 
	/// </summary>
	public class DRATAVELWebConfiguration
	{
		public string ConnectionString;
		public string LocalCacheDirectory;
		public string LocalWebApplicationDirectory;
		public ISecurityContext Certificate;
		public string RepositoryLocation;
		public string ActiveBackupMediaURL;

		public static readonly Version MinimumVersionRequired = new Version(2, 0, 0);
		public static readonly Version MaximumVersionSupported = new Version(2, 0, 9999);
	}
}
