/*
 * Adds the storage-handle surface to the file store. URI mirrors the base Location, Actor is the
 * credential when it is a security principal, and the object always reports itself ready.
 */
using System;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Handles;
using Common;
using Security;


namespace QUASADEX.Catalog.Implementation.FileStore
{
	/*
		Class  - FileStore21Storage
		Design - Expose storage behaviors and information.
	*/
	public abstract class FileStore21Storage: FileStore20, QUASADEX.Interfaces.IStorageHandle
	{
		public AccessControlSpecifier AccessControl { get; set; }
		public StorageLocator  Locator       { get { return null; } }
		/// <summary>
		/// Null whenever the credential does not implement ISecurityPrincipal.
		/// </summary>
		public ISecurityPrincipal Actor         { get { return this.Credential as ISecurityPrincipal; } }
		public byte[]          StorageID     { get { return null; } }
		public string          URI           { get { return this.Location; } }

		public FileStore21Storage(IExecutionTarget target): base(target) { }

		public ObjectState GetObjectState()
		{
			Log.Restraint("R3564-11: TODO: FileStore21Storage.GetObjectState");
			return ObjectState.ready;
		}
		/// <summary>
		/// Returns true at once and never invokes the callback.
		/// </summary>
		public bool WaitReady(Action<Exception> callback = null) { return true; }
		/// <summary>
		/// The file store takes no parameters; the argument is ignored.
		/// </summary>
		public void SetParameters(object argument) { }
	}
}
