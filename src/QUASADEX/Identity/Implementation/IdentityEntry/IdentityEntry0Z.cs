/*
 * Last layer of the identity-entry chain. It fixes KeyID to null, so the base ToString prints the
 * type name followed by empty parentheses.
 */
using System;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Notifications;
using QUASADEX.StereoTypes.Trust;
using Common;
using Communication.Interfaces;
using Security;

namespace QUASADEX.Identity.Implementation.IdentityEntry
{
    abstract class IdentityEntry0Z : IdentityEntry02Waiters
    {
        public override String KeyID => null;

        protected IdentityEntry0Z() 
        {
        }
    }
}
