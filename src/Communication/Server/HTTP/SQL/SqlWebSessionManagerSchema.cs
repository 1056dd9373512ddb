/*
 * Builds the session manager's schema under a fixed application name and version. For each listed
 * name, it reads one SQL object from the assembly resource with that name plus a ".sql" suffix and
 * adds it to the schema.
 */
using Common;
using Common.Data;
using System;
using System.Reflection;

namespace Communication.Server.HTTP.SQL
{
	public class SqlWebSessionManagerSchema : SqlSchemaTemplate
	{
        public SqlWebSessionManagerSchema()
        {
            ApplicationName = "SessionManager";
            Version = "1.0.2220";
            // construct the schema from existing resources.
            string[] names = { "WEB_SESSION", "WEB_SESSION_DATA", "WEB_SESSION_IDENTITY", "WEB_SERVER",
                               "WEB_SESSION_LOOKUP", "WEB_SESSION_SET", "WEB_SESSION_EXPIRE", "WEB_SESSION_PURGE",
                               "WEB_SESSION_IDENTITY_SET",
                               "WEB_SERVER_ENLIST", "WEB_SERVER_SELECT", "WEB_SERVER_CHANGE",
                               "SERVICE_GRANT", "SERVICE_GRANT_UPDATE", "SERVICE_GRANT_QUERY" };
            SqlSchemaObjectReader reader = new SqlSchemaObjectReader();
            Assembly asm = GetType().Assembly;
            // Objects are added in the order the names are listed.
            foreach (var s in names)
            {
                // The using block disposes each resource stream once its object has been read.
                using (var rs = asm.GetResourceStream(s + ".sql"))
                    AddObject(reader.Read(rs));
            }
        }
    }
}
