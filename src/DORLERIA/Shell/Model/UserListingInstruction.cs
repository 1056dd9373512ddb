/*
 * Implements "user-listing" (also "lu" and "user-list"), which lists users or credential material
 * from one of four sources chosen by -c, -f or -s. Without a source option, it lists the security
 * contexts of the named users, or all certificate contexts when no names are given. For context
 * listings, GetUserStatus builds one UserStatus per context concurrently and adds a display name
 * from a trust lookup, and PrintUserStatus renders them; -p shows manifest detail. The PFX listing
 * scans the credential directory for *.pfx files, and the validator listing prints each
 * certificate chain.
 */
using DORLERIA.Security.Abstract;
using DORLERIA.Security.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Security.Context;
using Security.P4363;
using DORLERIA.Shell.Data;
using DORLERIA.Security;
using DORLERIA.Configuration;

namespace DORLERIA.Shell.Model;

[CommandName("user-listing", "lu", "user-list")]
internal class UserListingInstruction : InstructionModelAsync
{
	public bool		   ShowManifest	 { get; set; }
	public string	 ? Source		 { get; set; }
	public List<string>	UserNames	 { get; }

	public UserListingInstruction()
	{
		UserNames = new();
	}

	public static UserListingInstruction Parse(IEnumerable<string> tokens)
	{
		var result = new UserListingInstruction();

		// Source options overwrite each other, so the last one wins: "-c -f" gives the PFX
		// listing. Names are collected from non-option tokens but are used only by the default
		// source.
		foreach (var token in tokens)
		{
			if (token.StartsWith("-"))
				switch (token)
				{
					default:
						throw new ArgumentException($"E4504-10: option {token.Quote()} unsupported.");

					case "-p": result.ShowManifest = true; break;
					case "-c": result.Source = "protection"; break;
					case "-f": result.Source = "pfx-listing"; break;
					case "-s": result.Source = "validator"; break;
				}
			else
				result.UserNames.Add(token);
		}

		return result;
	}

	public override async Task ExecuteAsync(IInstructionContext ic)
	{
		switch (Source)
		{
			// The cast throws InvalidCastException unless protection implements
			// IDatabaseProtectionService. Only credentials that are ISecurityContext are listed.
			case "protection"	: await PrintSecurityContexts(ic, ((IDatabaseProtectionService)ic.Collections.Protection).Credentials.OfType<ISecurityContext>()); break;
			case "pfx-listing"	: PrintPfxListing(ic); break;
			case "validator": PrintCertificateEntries(ic, ic.Collections.Protection.Validator.AllEntries); break;
			// Each named user is looked up with GetSecurity and asserted non-null.
			default			: await PrintSecurityContexts(ic, UserNames.Any() ? UserNames.Select(e => ic.GetSecurity(e)!) : ic.Certificates.Contexts); break;
		}
	}

    public static IEnumerable<SecurityContainerResult> GetPfxContainers()
    {
        // Returns file names without extension, each tagged "PFX". Directory.GetFiles throws if
        // the credential directory does not exist.
        var result = Directory.GetFiles(DORLERIAConfiguration.CredentialDirectory, "*.pfx").Select(e => new SecurityContainerResult { Name = Path.GetFileNameWithoutExtension(e), ContainerKind = "PFX" }).ToList();

		return result;
    }

    private async Task<UserStatus> GetUserStatus(IInstructionContext ic, ISecurityContext security)
    {
		var username = security.UserName;
		var result	 = new UserStatus();

		result.UserName		 = username;
        result.KeyIdentifier = security.KeyIdentifier;
		result.HasPrivateKey = security.HasPrivateKey;
		// Marks the entry that is the context's default security, compared with ==.
		result.IsDefault     = security == ic.GetSecurity();
		result.Credential    = security;
		result.RepositoryURIs = security.GetRepositoryURIs().ToList();

		try
		{
			// DisplayName is filled only when the self-trust lookup yields a manifest.
			var mentry = await ic.Collections.Trust.Lookup(username, TrustRelation.Self);

            if (mentry.Manifest is { } m)
				result.DisplayName = m.DisplayName;
		}
		catch (Exception x)
		{
			// A missing manifest (FileNotFoundException after pruning) is skipped silently. Other
			// failures only warn, so one bad user does not stop the listing.
			x = x.PruneToSignificant();

			if (x is not FileNotFoundException)
				Warning(true, $"W4521-06: user manifest unavailable: {x.Message}", x);
		}

		return result;
    }

	private void PrintPfxListing(IInstructionContext ic)
    {
        ic.Print($"D4692-01: PFX container directory {DORLERIAConfiguration.CredentialDirectory.Quote()}", LogSeverity.Notice);

        foreach (var e in GetPfxContainers())
            ic.Print($"D4691-01: {e.ContainerKind,-10} {e.Name}", LogSeverity.Notice);
    }

	private async Task PrintSecurityContexts(IInstructionContext ic, IEnumerable<ISecurityContext> source)
    {
        // Materialised so each context is enumerated exactly once for the concurrent lookups
        // below.
        source      = source.ToList();

		// Statuses are gathered concurrently, and WhenAll returns them in source order.
		var slist	= await Task.WhenAll(source.Select(s => GetUserStatus(ic, s)));

		// ShowManifest is passed for both display options.
		ic.PrintUserStatus(slist, ShowManifest, ShowManifest);
	}

    private void PrintCertificateEntries(IInstructionContext ic, IEnumerable<ICertificateEntry> entries)
    {
        // Each chain is headed by its first certificate's subject. "with private key" is added
        // only when a credential exists and reports a private key.
        foreach (var e in entries)
			ic.Print($"D5073-15: certificate {e.Chain[0].Subject.Quote()}{(e.Credential?.HasPrivateKey == true ? " with private key" : "")}:\n" + e.Chain.ToDebugString(), LogSeverity.Notice);
    }
}
