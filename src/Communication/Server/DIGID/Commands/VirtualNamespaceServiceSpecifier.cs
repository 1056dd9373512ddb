/*
 * Grammar for a virtual namespace service: storage comes from a translated asset or directly from
 * a storage-producing command, and an optional AS clause names the server identity.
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
        (
            asset . Storage = Translate($) .
        |
            ICommandWithStorageResult . Storage = $ .
        )
        [
            AS asset . ServerIdentity = Translate($) .
        ]
    ")]
    public class VirtualNamespaceServiceSpecifier : ServerSessionServiceSpecifier
    {
        public Object Storage;
        public Object ServerIdentity;
    }
}
