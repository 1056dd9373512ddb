/*
 * Plain record of an implementation name, management domain ID, host name and OS version.
 */
using System;

namespace MIF.Data
{
	public class MIEnumerator
	{
		public String Implementation;

		public String ManagementDomainID;

		public String HostName;

		public String OSVersion;
	}
}
