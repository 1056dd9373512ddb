/*
 * Contract for reading and writing credential bytes by key inside a given service credential
 * container.
 */
using QUASADEX;
using Common;
using Communication.Server.DIGID.Commands;
using Security.OAuth;

namespace Communication.Server.DIGID.Abstract
{
	public interface IServiceCredentialStore
	{
		byte[] Read(ServiceCredentialContainer container, string key);
		void Write(ServiceCredentialContainer container, string key, byte[] value);
	}
}
