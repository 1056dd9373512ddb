/*
 * Three key store configurations built on a common base that derives UniqueID and Name from the
 * concrete class name. The user and device stores persist through FileStorage, while the temporary
 * store uses VolatileStorage and reports IsTemporary as true.
 */
using System;
using System.Xml.Serialization;

using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Persistence;


using QUASADEX.Commands;


namespace QUASADEX.Security.Configuration
{
	abstract class ApplicationKeyStoreConfiguration : KeyStoreConfiguration
	{
		/// <summary>
		/// base.GetType() returns the runtime type, so for example a UserKeyStoreConfiguration gets
		/// "quasadex:KeyStoreConfiguration:UserKeyStoreConfiguration".
		/// </summary>
		public override string UniqueID { get { return "quasadex:KeyStoreConfiguration:" + base.GetType().Name; } }
		public override string Name { get { return base.GetType().Name; } }
	}

	class UserKeyStoreConfiguration : ApplicationKeyStoreConfiguration
	{
		public override Type Storage { get { return typeof(FileStorage); } }
		public override bool IsTemporary { get { return false; } }
	}

	class DeviceKeyStoreConfiguration : ApplicationKeyStoreConfiguration
	{
		public override Type Storage { get { return typeof(FileStorage); } }
		public override bool IsTemporary { get { return false; } }
	}

	class TemporaryKeyStoreConfiguration : ApplicationKeyStoreConfiguration
	{
		public override Type Storage { get { return typeof(VolatileStorage); } }
		public override bool IsTemporary { get { return true; } }
	}
}
