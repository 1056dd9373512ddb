/*
 * Parse reads the tokens with a position counter: position 1 handles flags and bare values, and
 * each value option moves to its own position for exactly one token before returning to 1. Execute
 * copies the parsed settings into a CredentialParameters object and passes it to
 * ic.Protection.CreateCredential. Before that, it validates the common name and, if needed,
 * prompts for a password. The name check runs before the password step, so a bad name fails before
 * any prompt appears. The status returned by CreateCredential is kept in Status.
 */
using DORLERIA.Security.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Security.Interfaces.Passwords;
using Security;
using DORLERIA.Validation;

namespace DORLERIA.Shell.Model;

/// <summary>
/// Handles "user-create": validates the name, gets a password if needed, and asks the protection
/// service to create a credential.
/// </summary>
[CommandName("user-create")]
public class UserCreateInstruction : InstructionModel
{
    /// <summary>
    /// Stays null unless "-m" is given; the null is passed on to CredentialParameters as is.
    /// </summary>
    public string                 ? Algorithm         { get; set; }
    public string                   CommonName        { get; set; }
    public List<string>             ExtendedKeyUsage  { get; private set; }
    /// <summary>
    /// Stays 0 unless "-b" is given; no range check is made here, so the value is passed on
    /// unchanged.
    /// </summary>
    public int                      NumberOfBits      { get; set; }
    public bool                     OverwriteExisting { get; set; }
    public IPasswordHandle        ? Password          { get; set; }
    public IRepositoryLocator     ? Repository        { get; set; }
    public string                 ? SecurityDirectory { get; set; }
    /// <summary>
    /// Not set by the constructor; it is assigned only after CreateCredential returns in Execute.
    /// </summary>
    public SecurityStatusResult     Status            { get; private set; }
    public bool                     UseMachineStore   { get; set; }
    public bool                     UseStore          { get; set; }

    public static UserCreateInstruction Parse(IEnumerable<string> tokens)
    {
        // Position 1 reads options and positional values; positions 2 to 7 each take the single
        // value after -b, -m, -r, -u, -c and -p, then go back to 1.
        var position = 1;
        var result   = new UserCreateInstruction();

        foreach (var token in tokens)
        {
            if (1 == position)
            {
                // Bare tokens fill CommonName first and then Password, so "alice secret" gives
                // name "alice" and password "secret". Once both are set, any further bare token
                // throws. If "-p-" or "-p x" came earlier, the second bare token already throws.
                if (token.StartsWith("-"))
					switch (token)
					{
						default:
							throw new ArgumentException($"E4504-10: option {token.Quote()} unsupported.");
						
						case "-s":
							
							result.UseStore = true;
							
							break;
						
						// Machine store implies store, so "-ms" alone is enough.
						case "-ms":
							
							result.UseMachineStore = true;
							result.UseStore        = true;
							
							break;
						
						case "-m":
							
							position = 3;

							break;

						case "-b":

							position = 2;

							break;

						case "-r":

							position = 4;

							break;

						case "-u":

							position = 5;

							break;

						case "-c":

							position = 6;

							break;
						
						case "-p":
							
							position = 7;
							
							break;
						
						case "-p-":
						case "--no-password":
							
							// An empty password counts as set, so no prompt appears later.
							result.Password = PasswordFactory.FromPlainText(string.Empty);
							
							break;
						
						case "-ox":

							result.OverwriteExisting = true;

							break;
					}
                else
                if (result.CommonName is null)
                    result.CommonName = token;
				else
				if (result.Password is null)
					result.Password = PasswordFactory.FromPlainText(token);
				else
					throw new ArgumentException($"E4518-01: parameter [CommonName] was already specified.");
			}
            else
            if (2 == position)
            {
               // The token after "-b" is never treated as an option, so "-b -1" parses to -1. "-b
               // big" throws.
               if (int.TryParse(token, out var i))
                   result.NumberOfBits = i;
               else
                   throw new ArgumentException("E4518-04: number of bits must be integral.");

                // Like every value position, this returns to 1 after one token. If the tokens end
                // right after a value option, that option is silently dropped.
                position = 1;
            }
            else
            if (3 == position)
            {
                result.Algorithm = token;
                position         = 1;
            }
            else
            if (4 == position)
            {
                // The locator is resolved during parsing, so an unknown repository surfaces before
                // Execute runs.
                result.Repository = InstructionModelAsync.RM.GetRepositoryLocator(token);
                position          = 1;
            }
            else
            if (5 == position)
            {
                // "-u" may repeat; each one adds an extended key usage.
                result.ExtendedKeyUsage.Add(token);
                position = 1;
            }
            else
            if (6 == position)
            {
                result.SecurityDirectory = token;
                position = 1;
            }
            else
			if (7 == position)
			{
				// Later password sources overwrite earlier ones; "-p- -p x" leaves the password
				// "x".
				result.Password = PasswordFactory.FromPlainText(token);
				position        = 1;
			}
		}

        return result;
    }

    public UserCreateInstruction()
    {
        ExtendedKeyUsage = new();
    }

    public override void Execute(IInstructionContext ic)
    {
        var cp    = new CredentialParameters();

        cp.Name              = CheckCommonName(CommonName);
        cp.SecurityDirectory = SecurityDirectory;
        cp.OverwriteExisting = OverwriteExisting;

        // Must run before Password is copied into the parameters, since it may fill Password from
        // the console.
        CheckPasswordSpecified(ic);
        
        cp.Password          = Password;
        cp.Algorithm         = Algorithm;
        cp.NumberOfBits      = NumberOfBits;
        cp.UseStore          = UseStore;
        cp.UseMachineStore   = UseMachineStore;
        // Null when "-r" was not given.
        cp.RepositoryURI     = Repository?.Location;
        cp.ExtendedKeyUsage  = ExtendedKeyUsage.ToArray();

        Trace(Verbose, $"M4831-11: user {CommonName.Quote()} creating ...", cp.ToDebugString());

        // If CreateCredential throws, Status keeps its previous value and the "created" message is
        // not printed.
        Status = ic.Protection.CreateCredential(cp);
        ic.Print($"M4830-10: user {CommonName.Quote()} created.", LogSeverity.Notice);

        Trace(Verbose, $"M4831-12: user {CommonName.Quote()} created:", Status.ToDebugString());
    }

    private string CheckCommonName(string argument)
    {
        // Empty or blank names are rejected here, before the validator sees them.
        if (string.IsNullOrWhiteSpace(argument))
            throw new ArgumentException("E4525-15: username required.");

        if (!UserNameValidator.IsValidCommonName(argument))
            throw new ArgumentException("E4525-16: username malformed.");

        return argument;
    }

	private void CheckPasswordSpecified(IInstructionContext ic)
	{
		// A password is needed only when neither given nor stored; non-interactive shells throw
		// instead of prompting.
		if (Password is null && !UseStore)

			if (!ic.IsInteractiveShell)
				throw new NotSupportedException("E4831-14: credential password required.");
			else
			{
				// Asks again until both entries match; there is no retry limit.
				while (true)
				{
					var pwd = ic.ReadPasswordFromConsole("? choose password:");
					var pw2 = ic.ReadPasswordFromConsole("? repeat password:");

					if (pwd == pw2)
					{
						// Only a matching pair leaves the loop; the first entry becomes the
						// password.
						Password = PasswordFactory.FromPlainText(pwd);

						break;
					}

					Warning(true, "M4525-14: password confirmation mismatch; please repeat.");
				}
			}
    }
}
