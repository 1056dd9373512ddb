/*
 * Keeps one certificate entry per user name and merges any later entry for the same user into the
 * stored one rather than replacing it. Entries arrive singly, in batches, or from a sharing
 * group's participants through a mapper. The With methods return the same instance, so calls can
 * be chained.
 */
using DORLERIA.Publications;
using Common;
using Security.Context;
using System;
using System.Collections.Generic;
using System.Text;

namespace DORLERIA.Security.Groups
{
    /// <summary>
    /// a group's certificates today.
    /// </summary>
    public class GroupCertificateCollection
    {
        public IEnumerable<GroupCertificateEntry> Certificates => this._certificates.Values;
        /// <summary>
        /// Keyed by GroupCertificateEntry.UserName, which is read once, when the entry is first
        /// inserted.
        /// </summary>
        readonly Dictionary<string, GroupCertificateEntry> _certificates;

        /// <summary>
        /// collection is emtpy?
        /// </summary>
        public bool IsEmpty => this._certificates.Count == 0;
        public int Count => this._certificates.Count;

        public GroupCertificateCollection()
        {
            this._certificates = new Dictionary<string, GroupCertificateEntry>();
        }

        public string ToDebugString()
        {
            var sb = new StringBuilder();
            foreach (var v in this._certificates.Values)
                {
                // Each line holds "- ", the role left-aligned in 20 columns, G when in the group
                // and R when in the repository (a blank otherwise), the user name left-aligned in
                // 10 columns, then the action; index 4 is printed before index 3.
                sb.AppendFormat("- {0,-20} {1}{2} {4,-10} {3}", v.Role, v.InGroup ? "G" : " ", v.InRepository ? "R" : " ", v.Action, v.UserName);
                sb.AppendLine();
                }
            return sb.ToString();
        }

        public GroupCertificateCollection WithCertificate(GroupCertificateEntry certificate)
        {
            var username = certificate.UserName;
            // For a duplicate user name the stored entry absorbs the new one through Merge, so the
            // argument object itself is not kept.
            if (!this._certificates.TryGetValue(username, out var entry))
                {
                this._certificates.Add(username, certificate);
                }
            else
                {
                entry.Merge(certificate);
                }
            return this;
        }
        public GroupCertificateCollection WithCertificates(IEnumerable<GroupCertificateEntry> certificates)
        {
            foreach (var c in certificates) WithCertificate(c);
            return this;
        }

        /// <summary>
        /// try to find current entry by username
        /// </summary>
        public GroupCertificateEntry TryGetEntry(string username)
        {
            // Returns null for an unknown user name, because TryGetValue leaves the out value at
            // its default.
            this._certificates.TryGetValue(username, out var entry);
            return entry;
        }

        public void Apply(GroupSecurityMapper mapper, SharingGroup sgroup)
        {
            foreach (var sp in sgroup.Participants)
                {
                // Goes through WithCertificate, so participants already present are merged instead
                // of added twice.
                WithCertificate(new GroupCertificateEntry(mapper, sp));
                }
        }

    }
}
