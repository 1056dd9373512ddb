/*
 * Declares the configuration grammar for the digital identity HTTP handler and for a password
 * service, plus two marker stereotypes for preference repositories.
 */
using QUASADEX;

namespace Communication.Server.DIGID.Commands
{
    using System;

    using QUASADEX.Attributes;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Server;
    using Common;

    [SyntaxSpecification(@"
        {
            AS IdentitySpecifier . PasswordManagerIdentity = $ .
        |
            ON identifier-with-suffix . Collection = Translate($) .
        |
            SENDER 
            (
                email . ActivationSender = MakeString($) .
            |
                identifier-with-suffix . ActivationSender = Translate($) .
            |
                MailRecipientSpecifier . ActivationSender = $ .
            )
        }   
    ")]
    public class DigitalIdentityHandlerFactory : HttpHandlerFactory
    {
        public Object PasswordManagerIdentity;
        public Object Collection;
        public Object ActivationSender;
    }

    [SyntaxSpecification(@"
        asset . PasswordManagerIdentity = Translate($) .
        ON asset . Collection = Translate($) .
    ")]
    public class DigitalIdentityPasswordServiceSpecifier : ServerSessionServiceSpecifier
    {
        public Object PasswordManagerIdentity;
        public Object Collection;
    }

    /// <summary>
    /// Empty marker type; the database variant below derives from it, so anything that accepts this
    /// stereotype also accepts the database one.
    /// </summary>
    public class DigidPreferenceRepositoryStereoType : StereoType
    {
    }

    public class DigidDatabasePreferenceRepositoryStereoType : DigidPreferenceRepositoryStereoType
    {
    }
}
