/*
 * Implements the login command. Parse turns tokens into a user name, an optional password, store
 * flags and an optional security directory. Execute opens a credential through the context's
 * protection service, asking for the password again on the console in an interactive shell. It
 * then registers the credential with the certificate registry and requires a private key. With
 * "-d", or when no default security exists, it makes this credential the default, selects the
 * first repository URI it carries as current and enlists all of them.
 */
using Common;
using Security;
using Security.Context;
using System;
using System.Collections.Generic;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Exceptions;
using DORLERIA.Security.Data;
using Security.Interfaces.Passwords;
using DORLERIA.Collections;
using DORLERIA.Repositories;
using System.Linq;
using DORLERIA.Security;

namespace DORLERIA.Shell.Model
{
    [CommandName("user-login", "login")]
    public class UserLoginInstruction : InstructionModel
    {
        /// <summary>
        /// Accepts a plain-text string, an IPasswordHandle or null; any other type fails in Execute
        /// through GetPasswordHandle.
        /// </summary>
        public object Password { get; set; }
        /// <summary>
        /// When preset, Execute skips opening a credential but still checks for a private key.
        /// </summary>
        public ISecurityContext Security { get; set; }
        public string SecurityDirectory { get; set; }
        public bool SetDefault { get; set; }
        public bool UseMachineStore { get; set; }
        public string UserName { get; set; }
        public bool UseStore { get; set; }

        public UserLoginInstruction()
        {
        }

        /// <summary>
        /// Example: "alice secret -d -c dir" gives UserName "alice", Password "secret", SetDefault
        /// true and SecurityDirectory "dir", the token after "-c" being read in state 2. A password
        /// that starts with "-" is taken as an option.
        /// </summary>
        public static UserLoginInstruction Parse(IEnumerable<string> tokens)
        {
            int state = 1;

            var op = new UserLoginInstruction();

            foreach (var t in tokens)
            {
                if (state == 1)
                {
                    switch (t)
                    {
                        case var token when token.StartsWith("-"):
                            switch (t)
                            {
                                case "-d":
                                    op.SetDefault = true;
                                    break;

                                case "-s":
                                    op.UseStore = true;
                                    break;

                                // The machine store implies the store, so "-ms" alone sets both
                                // flags.
                                case "-ms":
                                    op.UseStore = true;
                                    op.UseMachineStore = true;
                                    break;

                                case "-c":
                                    state = 2;
                                    break;

                                default:
                                    throw new ArgumentException($"E4504-10: login option {t.Quote()} unsupported.");
                            };
                            break;

                        // the string parameter after the user name is the password
                        case var token when op.UserName != null:
                            op.Password = t;                            
                            break;

                        // the first string parameter is the user name
                        case var token
                            when NameValidation.ValidateIdentifier(token) || NameValidation.IsQualifiedName(token):
                            op.UserName = token;
                            break;

                        // Reached only for the first non-option token when it is neither a valid
                        // identifier nor a qualified name.
                        default:
                            throw new ArgumentException("E4503-10: expected user identifier.");
                    }
                }
                else if(state == 2)
                {
                    op.SecurityDirectory = t;
                    state = 1;
                }
            }

            return op;
        }

        public override void Execute(IInstructionContext ic)
        {
            if (Security == null)
            {
                var parameters = new CredentialParameters()
                {
                    Name = UserName,
                    UseStore = UseStore,
                    Password = GetPasswordHandle(Password),
                    UseMachineStore = UseMachineStore,
                    SecurityDirectory = SecurityDirectory
                };

                // May block on console input in an interactive shell until a password is accepted.
                Security = TryOpenCredential(ic, parameters);

                // Register old and new certificate instances...
                Security = ic.Certificates.RegisterContext(Security);

                Trace(Verbose, $"M4521-01: user {Security.UserName} credential [{Security}] opened.");
            }

            if (!Security.HasPrivateKey)
            { 
                throw new NotSupportedException("E4830-09: credential private-key required.");
            }

            // Without "-d", an existing default is left in place and no repositories are enlisted.
            if (SetDefault || ic.GetSecurity() == null)
            {
                ic.SetSecurity(Security);

                Trace(Verbose, $"M4521-02: user {Security.UserName} is default.");

                // get all uris in the content of the pfx certificate file
                var repositories = Security
                    .GetRepositoryURIs()
                    .Select(GetRepository)
                    .ToArray();

                // With no repository URIs in the credential, the current repository is left
                // unchanged.
                if (repositories.Length != 0)
                    ic.SetRepository(repositories.First());

                // enlist all repositories.
                ((ICollectionManagerBase)ic.Collections).Repositories.Enlist(repositories);
            }
        }

        /// <summary>
        /// Retries only on InvalidPasswordException in an interactive shell. Outside one, the
        /// exception is rethrown with its stack trace kept.
        /// </summary>
        private ISecurityContext TryOpenCredential(IInstructionContext ic, CredentialParameters p)
        {
            ISecurityContext result;

            do
            {
                try
                {
                    result = ic.Protection.OpenCredential(p);
                }
                catch (InvalidPasswordException ex)
                {
                    if (ic.IsInteractiveShell)
                    {
                        // read password from console
                        result = null;
                        // Replaces the password on the same parameters object, so the next attempt
                        // uses the console input.
                        p.Password = PasswordFactory.FromPlainText(ic.ReadPasswordFromConsole());
                    }
                    else
                        throw ex.PreserveStackTrace();
                }
            }
            while (result == null);


            return result;
            
        }

        /// <summary>
        /// A string is wrapped with PasswordFactory, an existing handle is passed through and null
        /// stays null.
        /// </summary>
        private IPasswordHandle GetPasswordHandle(object password)
        {
            IPasswordHandle result;

            if (password is string text)
                result = PasswordFactory.FromPlainText(text);
            else if (password is IPasswordHandle handle)
                result = handle;
            else if (password is null)
                result = null;
            else
                throw new NotSupportedException($"E4661-13: password argument [{password.GetType().Name}] was not supported.");

            return result;
        }

        private IRepositoryLocator GetRepository(string uri)
        {
            return RM.GetRepositoryLocator(uri);
        }
    }
}
