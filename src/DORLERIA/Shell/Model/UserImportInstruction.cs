/*
 * Parse treats each bare token as the transfer code, while "-u" and "-r" each take one following
 * value. Execute builds a PFX transfer from the protection service, the repository and the
 * optional user context. It acquires the credential with the transfer code, registers it with the
 * certificate contexts, and saves it under its common name. Credential is filled only after every
 * step has succeeded.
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
using DORLERIA.Repositories;

namespace DORLERIA.Shell.Model;

/// <summary>
/// Handles "user-import": fetches a credential by transfer code, registers it and saves it under
/// its common name.
/// </summary>
[CommandName("user-import")]
public class UserImportInstruction : InstructionModelAsync
{
	public  string                     ? TransferCode { get; set; }
	public  string                     ? Password     { get; set; }
	public  ISecurityContext           ? Credential   { get; private set; }
	public  IRepositoryLocator         ? Repository   { get; set; }
	public string                      ? UserName     { get; set; }

	public static UserImportInstruction Parse(IEnumerable<string> tokens)
	{
		var position = 1;
		var result   = new UserImportInstruction();

		foreach (var token in tokens)
		{
			if (1 == position)
			{
                // Every bare token overwrites TransferCode, so with several the last one is used.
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
					result.TransferCode = token;
			}
			else
			if (2 == position)
			{
				result.UserName = token;
				position        = 1;
			}
			else
			if (3 == position)
			{
				result.Repository = RepositoryManager.Lookup(token);
				position          = 1;
			}
		}

		return result;
	}

	public override async Task ExecuteAsync(IInstructionContext ic)
	{
		// With no bare token, TransferCode is null and that null goes into the token.
		var token = new DORLERIA.Security.Data.SecurityTransferToken { TransferCode = TransferCode! };
		var tfr   = new DORLERIA.Security.P4585CubePfxTransfer
		{
			Provider   = ic.Protection as DORLERIA.Security.ISecurityTransfer,
			Repository = Repository ?? ic.GetRepository(required: true),
			Security   = ic.GetSecurity(UserName, required: false),
			Password   = Password
		};

		var csc    = await tfr.Acquire(token);
        // The registered context replaces the fetched one, so the saved and kept credential is the
        // registered instance.
        csc = ic.Certificates.RegisterContext(csc);

		var cp = new DORLERIA.Security.Data.CredentialParameters();

		// The file name comes from the credential's own common name, not from "-u".
		cp.FileName = csc.CommonName;
		// Nothing in the parser sets Password, so a null value reaches FromPlainText here.
		cp.Password = PasswordFactory.FromPlainText(Password!);

		Trace(true, $"M5115-14: DORLERIA import credential {csc.UserName.Quote()} ...");

		// If Save throws, Credential stays unset even though the context was already registered.
		ic.Protection.Save(csc, cp);

		Credential  = csc;
	}
}
