/*
 * Defines the AuthorityLog SQL schema template at version 1.0.2264.2, built from five named
 * resource files in the assembly of the instance's runtime type.
 */
using System;
using System.Reflection;
using Common.Data;

namespace QUASADEX.Security.Schema
	{
	public class AuthorityLogDatabaseSchemaTemplate : SqlSchemaTemplate
		{
		public AuthorityLogDatabaseSchemaTemplate()
			{
			ApplicationName = "AuthorityLog";
			Version = "1.0.2264.2";

			AddResourceFiles
				(
				GetType().Assembly,
				"AUTHORITY_CERTIFICATE",
				"AUTHORITY_LOG",
				"AUTHORITY_E_REGISTER",
				"AUTHORITY_E_LOG_WRITE",
				"AUTHORITY_E_LOG_READ"
				);
			}
		}
	}
