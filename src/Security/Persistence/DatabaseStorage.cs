/*
 * Storage that opens SQL catalogs and makes sure the key store schema is installed first.
 * Parameters with a connection factory use it directly and install the schema through the factory
 * when it can act as a schema host. Parameters without a factory treat Path as a connection string
 * and install the schema only the first time that exact string is seen in the process. The lock
 * and the record of installed strings are static, so every instance shares them.
 */
using System.Collections.Generic;
using Common.Data;
using Security.Catalogs;
using Security.Interfaces;
using Security.Persistence.SQL;

namespace Security.Persistence
{
    internal class DatabaseStorage : Storage
    {
        private static readonly object _glockobj = new object();

        private static readonly HashSet<string> _installedlocations = new HashSet<string>();

        public override ICatalog OpenCatalog(object datasource)
        {
            ICatalog c;

            if (datasource is CatalogOpenParameters p)
            {
                if (p.Factory is IDbConnectionFactory dbFactory)
                {
                    // A factory that is not also a schema host is used without any schema step.
                    if (p.Factory is ISqlSchemaHost schemaHost)
                    {
                        ValidateSchema(schemaHost);
                    }

                    c = new SqlDatabaseCatalog(dbFactory, p.Label);
                }
                else
                {
                    // Without a factory, Path is taken as the connection string.
                    c = OpenFromConnectionString(p.Path, p.Label);
                }
            }
            else
            {
                c = base.OpenCatalog(datasource);
            }

            return c;
        }

        private ICatalog OpenFromConnectionString(string cs, string label)
        {
            ICatalog s;
            
            lock (_glockobj)
            {
                // HashSet.Add returns true only for a string not yet recorded, so later opens with
                // the same connection string skip installation.
                if (_installedlocations.Add(cs))
                {
                    MsSqlSchemaHost schemaHost = new MsSqlSchemaHost(cs);
                    SqlSchemaInstaller dbInstaller = new SqlSchemaInstaller(schemaHost);
                    dbInstaller.Install(new KeyStoreDatabaseSchemaTemplate());
                }
            }

            s = new SqlDatabaseCatalog(cs, label);

            return s;
        }

        private void ValidateSchema(ISqlSchemaHost host)
        {
            // Unlike the connection string path, this runs the installer on every open; the shared
            // lock keeps installs from running concurrently.
            lock (_glockobj)
            {
                SqlSchemaInstaller dbInstaller = new SqlSchemaInstaller(host);
                dbInstaller.Install(new KeyStoreDatabaseSchemaTemplate());
            }
        }
    }
}
