/*
 * Contracts for registering a manifest entry as a contact, which yields a security context, and
 * for finding a contact by username as a credential paired with its entry.
 */
using System.Threading.Tasks;

using DORLERIA.Manifest;

using Security.Context;

namespace DORLERIA.Interfaces
{
	public interface IContactManager
	{
		Task<ISecurityContext> Add(IManifestEntry entry, bool store = true);
		IContactReference Lookup(string username);
	}

	public interface IContactReference
	{
		ISecurityContext Credential { get; }
		IManifestEntry ManifestEntry { get; }
	}
}
