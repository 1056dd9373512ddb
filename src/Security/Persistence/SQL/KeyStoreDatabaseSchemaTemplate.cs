/*
 * Schema template that names the key store schema and loads its SQL objects from embedded
 * resources. The five names are read in list order from resources named "<name>.sql" in the same
 * assembly, and each is parsed by one shared reader and added to the template.
 */
using System;
using Common;
using Common.Data;

namespace Security.Persistence.SQL
{
    public class KeyStoreDatabaseSchemaTemplate: SqlSchemaTemplate
    {
        public KeyStoreDatabaseSchemaTemplate()
        {
            ApplicationName = "KeyStoreDatabaseSchema";
            Version = "1.0.1732";
            
            string[] resources = 
                new string[]
                {
                    "KEYSTORE_LABEL",
                    "KEYSTORE_ENTRY",
                    "KEYSTORE_READ",
                    "KEYSTORE_WRITE",
                    "KEYSTORE_DELETE"
                };

            SqlSchemaObjectReader  reader = new SqlSchemaObjectReader();
            var schemaassembly = GetType().Assembly;

            foreach(string name in resources)
            {
                // Each resource stream is disposed once its object has been read.
                using(var input = schemaassembly.GetResourceStream($"{name}.sql"))
                {
                    this.AddObject(reader.Read(input));
                }
            }
        }
    }
}
