/*
 * Participant with a set of untyped roles: WithRoles takes a new sequence and returns a
 * participant, and HasRole checks a role by type.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Commands;


namespace QUASADEX.Interfaces
{
    public interface IConversationParticipant: IParticipant
    {
        #region Members

        IEnumerable<object> Roles { get; }

        IConversationParticipant
        WithRoles(IEnumerable<object> roles);

        bool HasRole(Type roletype);


        #endregion
    }

}
