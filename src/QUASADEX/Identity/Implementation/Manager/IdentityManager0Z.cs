/*
 * Top of the manager chain, combining the default identity, inquiry, trust, remoting, keys and
 * groups layers. It adds no members and only passes the target to the base.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Trust;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using QUASADEX.StereoTypes;
using QUASADEX.Trust;
using Common;
using Communication.Interfaces;
using Security;

namespace QUASADEX.Identity.Implementation.Manager
{
    abstract class IdentityManager0Z : IdentityManager07Groups
    {
        public IdentityManager0Z(IExecutionTarget et) : base(et)
        {
        }
    }
}
