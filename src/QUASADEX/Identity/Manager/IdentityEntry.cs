/*
 * Base for identity entries that stores the IIdentityManagerToEntry they report to. The
 * constructor sets it once, and it cannot be reassigned afterwards.
 */
using System.Diagnostics.Contracts;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Implementation.IdentityEntry;
using QUASADEX.Interfaces;
using QUASADEX.Trust;

using Security;
using Common;

namespace QUASADEX.Identity.Manager
{
    internal abstract class IdentityEntry : IdentityEntry0Z
    {
        protected override IIdentityManagerToEntry Parent { get; }

        protected IdentityEntry(IIdentityManagerToEntry parent)
        {
            Parent = parent;
        }
    }
}
