/*
 * Keeps a set of sharing participants keyed by user name, each holding one role, and turns that
 * set into a publication access list. The With methods check the name, then add the participant or
 * overwrite its role under a lock on the map. They return the same group so calls can chain, and
 * merging lists or whole groups funnels through the single-name overload. ToACL maps Editor and
 * Writer to their own permissions and every other role to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using DORLERIA.Validation;
using DORLERIA.Publications.Data;

namespace DORLERIA.Publications
{
    /// <summary>
    /// A representation of a dynamic group as a set of participants.
    /// </summary>
    public partial class SharingGroup
    {
        /// <summary>
        /// Uses the default ordinal, case-sensitive string comparison, so each exact name has at
        /// most one participant. The map is also the lock object for adding, looking up and
        /// removing.
        /// </summary>
        private Dictionary<string, SharingParticipant> _pmap;

        public IEnumerable<SharingParticipant> Participants { get => _pmap.Values; }

        public SharingGroup()
        {
            _pmap = new Dictionary<string, SharingParticipant>();
        }

        public string ToDebugString()
        {
            // Each participant becomes one line, with the role left-aligned and padded to 16
            // characters before the user name.
            return
                Participants
                .Select(p => $"- {p.Role,-16} {p.UserName}")
                .ToSeparatorList("\n");
        }

        protected void Check(bool condition, string? message = null)
        {
            if (!condition)
            {
                throw new ApplicationException(message ?? "E4525-23: sharing group check.");
            }
        }

        public SharingGroup WithParticipant(string username, SharingRole role = SharingRole.Reader)
        {
            // Null and empty names are rejected here, before the validator sees them.
            if (String.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }
            if (!UserNameValidator.IsValidUserName(username))
            {
                throw new ArgumentException("E4525-55: sharing participant username " + username.Quote() + " was malformed.");
            }
            lock (_pmap)
            {
                SharingParticipant? existing;
                // A repeated name keeps its existing object and only has its role replaced. For
                // example, adding "ann" as Reader and then as Writer leaves one entry with Writer,
                // so the last role wins.
                if (!_pmap.TryGetValue(username, out existing))
                {
                    existing = new SharingParticipant();
                    existing.UserName = username;
                    existing.Role = role;
                    _pmap[username] = existing;
                }
                else
                {
                    existing.Role = role;
                }
            }
            return this;
        }

        /// <summary>
        /// Only the name and role are copied, so later changes to the argument do not affect the
        /// group.
        /// </summary>
        public SharingGroup WithParticipant(SharingParticipant participant)
        {
            WithParticipant(participant.UserName, participant.Role);
            return this;
        }

        public SharingGroup WithParticipants(IEnumerable<SharingParticipant> participants)
        {
            foreach (SharingParticipant participant in participants)
            {
                WithParticipant(participant);
            }
            return this;
        }

        /// <summary>
        /// A null group is ignored. For names in both groups, the other group's role wins.
        /// </summary>
        public SharingGroup WithGroup(SharingGroup? other)
        {
            if (other != null)
            {
                WithParticipants(other.Participants);
            }
            return this;
        }

        public SharingParticipant? GetParticipant(string username)
        {
            lock (_pmap)
            {
                // An unknown name leaves p at its default, so the method returns null.
                _pmap.TryGetValue(username, out var p);
                return p;
            }
        }

        public PublicationACL ToACL()
        {
            return new PublicationACL(this.Participants.Select(ConvertToACEntry));
        }

        public bool Remove(string username)
        {
            lock (_pmap)
            {
                // Returns false when the name was not present.
                return _pmap.Remove(username);
            }
        }

        private PublicationACEntry ConvertToACEntry(SharingParticipant argument)
        {
            return new PublicationACEntry(argument.UserName, ConvertToPermission(argument.Role));
        }

        private PublicationPermission ConvertToPermission(SharingRole role)
        {
            switch (role)
            {
                case SharingRole.Editor:
                    return PublicationPermission.verb;
                case SharingRole.Writer:
                    return PublicationPermission.write;
                // Covers Reader and any unlisted role value.
                default:
                    return PublicationPermission.read;
            }
        }
    }
}
