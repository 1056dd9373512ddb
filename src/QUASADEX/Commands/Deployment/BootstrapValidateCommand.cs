/*
 * Holds the options of a bootstrap validation, whose clauses may come in any order with a repeat
 * overwriting its field, and a result record with its RecordSource collection.
 */
using QUASADEX;
using QUASADEX.Commands.Catalog;
using Common;
using System;
using System.Collections.Generic;


namespace QUASADEX.Commands.Deployment
{
	[SyntaxSpecification(@"
        {
            DeploymentDefinition . Definition = $ .
        |
            REBUILD . Rebuild = 1 .
        |
            AS IdentitySpecifier . Actor = $ .
        |
            PERMISSION PermissionSpecifier . Permission = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            IGNORE TRUST . IgnoreTrust = MakeLong(1) .
        |
            BRANCH . Branch = $ .
        }
    ")]
	public class BootstrapValidateCommand : PackageCommand
	{
		public Object Definition;
		public CatalogSpecifier Catalog;
		public Object Actor;
		/// <summary>
		/// Set to true by REBUILD; IgnoreTrust, by contrast, is an object that stays null unless
		/// IGNORE TRUST stores MakeLong(1).
		/// </summary>
		public bool Rebuild;
		public Object Permission;
		public Object IgnoreTrust;
		public Object Branch;
	}

	public class BootstrapResult
	{
		public String Title;
		public ObjectState State;
		public String Version;
		public String Action;
		public Object Error;
	}

	public class BootstrapResultCollection : RecordSource<BootstrapResult>
	{
		public BootstrapResult[] Results;
		/// <summary>
		/// Returns the Results array itself, so it is null if unset.
		/// </summary>
		public override IEnumerable<Object> GetRecords()
		{
			return Results;
		}
	}
}
