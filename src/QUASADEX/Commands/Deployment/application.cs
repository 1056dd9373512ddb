/*
 * Declares the shapes for installing and listing applications. The install command's grammar takes
 * a name, then exactly one package form (a package reference or a translated identifier), then an
 * optional TO location. A status collection exposes per-application records as its record
 * sequence.
 */
using System;
using System.Collections.Generic;
using QUASADEX;
using Common;

namespace QUASADEX.Commands.Deployment
{
	[SyntaxSpecification(@"
        identifier . Name = $ .
        (
            PackageReference . Package = $ .
        |
            identifier-with-suffix . Package = Translate($) .
        )

        [
            TO NamespacePathSpecifier . Location = $ .
        ]
    ")]
	public class ApplicationInstallCommand : PackageCommand
	{
		public object Package;
		public object Location;
		public string Name;
	}

	public class ApplicationStatusResult
	{
		public string Name;
		public string InstallLocationURI;
		public ObjectState State;
		public string Version;
	}

	public class ApplicationStatusCollection : RecordSource<ApplicationStatusResult>
	{
		public ApplicationStatusResult[] Applications;

		/// <summary>
		/// Returns the Applications array itself, so the sequence is null until that field is
		/// assigned.
		/// </summary>
		public override IEnumerable<object> GetRecords()
		{
			return Applications;
		}
	}

	[SyntaxSpecification]
	public class ApplicationListCommand : PackageCommand
	{
	}
}
