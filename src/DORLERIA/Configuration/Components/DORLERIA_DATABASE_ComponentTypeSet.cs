/*
 * Exposes four fixed types (the database schema, writer, reader and DB4183Namespace) by returning
 * one shared static array from GetTypes.
 */
using System;
using System.Collections.Generic;
using DORLERIA.Database;
using Common;

namespace DORLERIA.Configuration.Components {
    class DORLERIA_DATABASE_ComponentTypeSet : ITypeSet {
        readonly static Type[] _types = {
			typeof(DORLERIADatabaseSchema),
			typeof(DORLERIADatabaseWriter),
			typeof(DORLERIADatabaseReader),
			typeof(DB4183Namespace)
        };

		public IEnumerable<Type> GetTypes() => _types;
	}
}
