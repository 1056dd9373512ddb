/*
 * Implements "user-export": it checks the selected user's credential password, then establishes a
 * P4585CubePfxTransfer through the context's protection service and prints the resulting transfer
 * code. Parse accepts only -u for the user and -r for the repository and rejects all positional
 * arguments. Password is not set by Parse, so it keeps the empty string from the constructor
 * unless set from outside. TransferCode and Location are recorded only after the transfer
 * succeeds.
 */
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
using Security;
using DORLERIA.Security;
using DORLERIA.Repositories;

namespace DORLERIA.Shell.Model;

[CommandName("user-export")]
public class UserExportInstruction : InstructionModelAsync
{
    public string             ? Password    { get; set; }
    public IRepositoryLocator ? Repository  { get; set; }
	public string               TransferCode{ get; private set; }
	public string               Location    { get; private set; }
	public string             ?   UserName    { get; set; }

    public UserExportInstruction()
    {
        Password = string.Empty;
    }

    public static UserExportInstruction Parse(IEnumerable<string> tokens)
    {
        // State 1 expects an option, state 2 reads the user name after -u, and state 3 reads the
        // repository after -r.
        var position = 1;
        var result   = new UserExportInstruction();

        foreach (var token in tokens)
        {
            if (1 == position)
            {
				if (token.StartsWith("-"))
					switch (token)
					{
						default:
							throw new ArgumentException($"E4586-15: option {token.Quote()} was not supported.");

						case "-u":

							position = 2;

							break;

						case "-r":

							position = 3;

							break;
					}
				else
					throw new ArgumentException($"E4586-14: argument not accepted.");
            }
            else
            if (2 == position)
            {
                result.UserName = token;
                position       = 1;
            }
            else
            if (3 == position)
            {
                // The repository token is resolved by name through RepositoryManager.Lookup.
                result.Repository = RepositoryManager.Lookup(token);
                position          = 1;
            }
		}

        return result;
    }

    public override async Task ExecuteAsync(IInstructionContext ic)
    {
        // The protection service must support ISecurityTransfer; otherwise the command fails
        // before any credential is touched.
        if (ic.Protection is not ISecurityTransfer src)
			throw new NotSupportedException("E4586-16: security transfer not supported.");

        // UserName is null when -u was omitted, and the returned context is asserted non-null.
        var csc = ic.GetSecurity(UserName)!;

		// A null Password is checked as the empty string.
		if (!CheckPassword(csc, Password ?? string.Empty))
			throw new ArgumentException("E4588-25: credential password mismatch.");

        // The -r repository wins; otherwise the context's repository is required.
        var tfr = new DORLERIA.Security.P4585CubePfxTransfer
        {
            Provider   = src,
            Security   = csc,
            Repository = Repository ?? ic.GetRepository(required: true),
            Password   = Password
        };

        // If Establish throws, TransferCode and Location stay unset.
        var result   = await tfr.Establish();
		TransferCode = result.TransferCode;
		Location     = tfr.Repository.Location;

		ic.Print($"Q4586-17: security transfer code {result.TransferCode.Quote()}.", LogSeverity.Notice);
    }

	/// <summary>
	/// Only PFX credentials that carry a password are actually verified. Every other credential
	/// passes with a warning, so this check never fails for them.
	/// </summary>
	private bool CheckPassword(ISecurityContext credential, string password)
	{
		if (credential is PfxSecurityCredential pfc && pfc.HasPassword)
			return pfc.CheckPassword(PasswordFactory.FromPlainText(password));

		Warning(true, $"W4588-24: credential [{credential}] does not support password, not checking.");

		return true;
	}
}
