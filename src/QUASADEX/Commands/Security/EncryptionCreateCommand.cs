/*
 * Parses an encryption request whose clauses may repeat in any order. Each TO adds a recipient and
 * AS sets the sender. A content specifier or a FROM command sets Content, with the later clause
 * overwriting the earlier.
 */
namespace QUASADEX.Commands.Security;

using System.Collections.Generic;
using Common;
using Interfaces;

[SyntaxSpecification(@"
        {
            TO 
            (
                identifier-with-suffix . AddRecipient(Translate($)) .
            |
                email . AddRecipient(MakeString($)) .
            |
                ICommandWithIdentityResult . AddRecipient($) .
            )
        |
            AS IdentitySpecifier . Sender = $ .
        |
            ContentSpecifier . Content = $ .
        |
            FROM ICommandWithResult . Content = $ .
        }
    ")]
    public class EncryptionCreateCommand : SecurityCommand, ICommandWithResult
    {
        /// <summary>
        /// Recipients mixes translated identifiers, email strings and nested commands with identity
        /// results, such as CertificateInstallCommand.
        /// </summary>
        public List<object> Recipients = new List<object>();
        public object Sender, Content;

        private void AddRecipient(object arg)
        {
            this.Recipients.Add(arg);
        }
    }
