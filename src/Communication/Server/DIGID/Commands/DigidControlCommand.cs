/*
 * Declares the grammar of a DIGID control command and the record it reports. A label sets Action,
 * followed by a braced group of clauses for domain, authority, plain password or source file. The
 * SyntaxSpecification binds each parsed value to the field of the same name, hence the
 * Object-typed fields. DigidStatusResult carries state, any error and the names, certificate
 * hashes and subject keys of the root and the CA.
 */
using System;

namespace Communication.Server.DIGID.Commands
{
    using QUASADEX;
    using QUASADEX.Attributes;
    using QUASADEX.Commands;
    using Common;

    [SyntaxSpecification(@"
        LabelSyntax . Action = $ .
        {
            DOMAIN LabelSyntax . DomainName = $ .
        |
            AUTHORITY LabelSyntax . Authority = $ .
        |
            PASSWORD PLAIN LabelSyntax . Password = $ .
        |
            FILE NamespacePathSpecifier . Source = $ .
        }
    ")]
    public class DigidControlCommand : ICommandWithResult
    {
        public Object Action;
        public Object Authority;
        public Object DomainName;
        public Object Password;
        public Object Source;
    }

    [HtmlConverter("RecordToHtmlConverter")]
    public class DigidStatusResult
    {
        public ObjectState State;
        public Exception Error;
        public string RootName;
        public string RootCertHash;
        public string RootSubjectKey;
        public string CAName;
        public string CACertHash;
        public string CASubjectKey;
    }
}
