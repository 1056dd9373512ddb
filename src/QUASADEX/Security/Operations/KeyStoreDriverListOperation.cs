using System;
using System.Linq;
using Common;
using QUASADEX;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security;
using QUASADEX.Security.Abstract;
using Security;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// <para>Lists available key-store drivers.</para></summary>
	/// <seealso cref="QUASADEX.Security.Abstract.KeyStoreOperation" />
	internal class KeyStoreDriverListOperation : KeyStoreOperation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="KeyStoreDriverListOperation"/> class with the specified
		/// execution context and operation journal writer.</summary>
		public KeyStoreDriverListOperation(IExecutionContext ec, OperationJournalWriter journal = null)
				: base(ec, journal) { return; }

		/// <summary>
		/// Lists the available key-store drivers.</summary>
		/// <returns>
		/// The return value is the collection of key-store driver descriptions. </returns>
		public KeyStoreDriverInfoCollection Execute()
		{
			KeyStoreDriverInfoCollection returnvalue = new KeyStoreDriverInfoCollection();

			returnvalue.Drivers = (from c in KeyStoreConfigurationEnumerator.Available
					select ConvertToInfo(c)).ToList();

			return returnvalue;
		}

		/// <summary>
		/// Builds one driver description from a configuration; a configuration that cannot report
		/// its implementation is still listed, only as disabled.
		/// </summary>
		private KeyStoreDriverInfo ConvertToInfo(global::Security.Interfaces.KeyStores.KeyStoreConfiguration configuration)
		{
			KeyStoreDriverInfo keystoreinfo = new KeyStoreDriverInfo();
			keystoreinfo.ConfigurationType = configuration.GetType();

			try
			{
				keystoreinfo.ImplementationType = configuration.Implementation;
				// Implementation or IsOperational may throw for a driver that cannot load; that
				// must not break the whole listing.
				keystoreinfo.State = configuration.IsOperational? ObjectState.enabled : ObjectState.disabled;
			}
			catch (Exception)
			{
				// leave implementaton type null
				keystoreinfo.State = ObjectState.disabled;
			}
			
			// These properties are read outside the try, so an exception here still ends the
			// listing.
			keystoreinfo.Name		 = configuration.Name;
			keystoreinfo.Unique		 = configuration.UniqueID;
			keystoreinfo.IsTemporary = configuration.IsTemporary;
			keystoreinfo.Version	 = configuration.Version;

			return keystoreinfo; }
	}
}
