using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Common;
using Common.Collections;
using Common.Stateful;

using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Collections;
using DORLERIA.Collections.Data;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using DORLERIA.Interfaces;
using DORLERIA.Publications;
using DORLERIA.Serialization;
using DORLERIA.Security;
using DORLERIA.Streams;

using Security.Context;

namespace DORLERIA.Contacts
{
    /// <summary>
    /// A contact manager maintains and resolves references
    /// to a set of known contacts in support of senmding and
    /// receiving 4260 messages.
    /// </summary>
    internal class DORLERIAContactManager : StatefulObject, IContactManager
    {
        #region Public Properties

        /// <summary>
        /// Get the user's collection manager.
        /// </summary>
        public ICollectionManager Collections { get; }

        /// <summary>
        /// Collection namespace path to the contacts store.
        /// </summary>
        public string[] ContainerPath { get; }

        #endregion
        #region Constructors

        /// <summary>
        /// Construct a contact manager.
        /// </summary>
        /// <param name="collections">The user's collection manager instance.</param>
        public DORLERIAContactManager(ICollectionManager collections, params string[] path)
        {
            this.Collections = collections;
            // An empty path falls back to the "@" / "contacts" container; a non-empty path is kept
            // as given, not copied.
            this.ContainerPath = path.Length == 0 
                ? new string[] { "@", "contacts" } 
                : path;
            // Keyed by username with the default ordinal string comparison, so names differing
            // only in case get separate entries.
            _contacts = new Dictionary<string, ContactEntry>();
        }

        #endregion

        protected bool ShowTracking => Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIAContactTrackingTraceFlag));
        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIAContactManager));
        #region Public Methods

        /// <summary>
        /// Add to the contact manager from a contact.
        /// </summary>
        /// <param name="mentry">A fully loaded manifest entry, i.e., A contact</param>
        /// <param name="store">True to store contact.</param>
        /// <returns>The loaded credential of the contact manifest entry.</returns>
        public async Task<ISecurityContext> Add(IManifestEntry mentry, bool store = true)
        {
            // The credential is loaded before the table is touched, so a failed load throws here
            // and leaves no empty entry behind for that username.
            var loaded = await DORLERIACertificateLoader.LoadCertificate(this.Collections, mentry, null);
            // The table key is the username taken from the loaded credential, not from the
            // manifest entry, so every credential for one user lands in a single entry.
            var centry = GetEntry(loaded.UserName, true);
            // The newest credential becomes the entry's current one whether or not it is stored
            // below.
            centry.Add(mentry, loaded);
            if (store)
            {
                // The write path is the container path, then the contact's username, then the
                // manifest entry's own elements.
                var self = ChangeSetFactory.CreateChangeSet().WithElements(mentry.Self.Elements);
                self = self.PrependPath(PathBuilder.Parse(loaded.UserName)).PrependPath(this.ContainerPath);
                // The write happens after the in-memory add, so a failing write leaves the contact
                // known in memory but not persisted.
                self = ((INamespaceIO)this.Collections).Write(self, null);
                Trace(Verbose, $"M4497-05: CHAT contact to {this.ContainerPath.ToRootedPath().Quote()}:", self.ToDebugString());
            }
            return loaded;
        }

        /// <summary>
        /// Lookup a contact reference by username.
        /// </summary>
        /// <param name="username">The username of the contact.</param>
        /// <returns>The reference if found; otherwise null.</returns>
        public IContactReference Lookup(string username)
        {
            IContactReference contact = null;
            // Lookup never creates an entry; an unknown username yields null.
            var centry = GetEntry(username, false);
            if (centry != null)
            {
                // This is the latest credential added for the user, not every credential
                // collected.
                contact = centry.Contact;
            }
            return contact;
        }

        #endregion
        #region Private State

        /// <summary>
        /// Collected contacts, but not necessarily trusted.
        /// </summary>
        private readonly Dictionary<string, ContactEntry> _contacts;

        /// <summary>
        /// Report a contact CHANGE has occurred.
        /// </summary>
        /// <param name="centry">The contact entry that was modified.</param>
        private void ReportModified(ContactEntry centry)
        {
            Trace(ShowTracking, $"M4998-04: user {centry.UserName.Quote()} contact-entry modified.");
        }

        /// <summary>
        /// Get the contact entry for a username.
        /// </summary>
        /// <param name="username">The username of the contact.</param>
        /// <param name="createif">True to create the entry when not found.</param>
        /// <returns>The entry if found or created; otherwise null.</returns>
        private ContactEntry GetEntry(string username, bool createif)
        {
            ContactEntry centry;
            // The lock makes the check-then-add atomic, so concurrent calls for the same username
            // share one entry instead of racing on Dictionary.Add.
            lock (_contacts)
            {
                // When createif is false and the name is missing, TryGetValue leaves centry null
                // and null is returned.
                if (!_contacts.TryGetValue(username, out centry) && createif)
                {
                    centry = new ContactEntry(this, username);
                    _contacts.Add(username, centry);
                }
            }
            return centry;
        }

        #endregion

        #region (Private) Helpers

        /// <summary>
        /// Specialized reference to a collected credential.
        /// </summary>
        private class CredentialEntry : IContactReference
        {
            /// <summary>
            /// Get the (fully loaded) manifest entry.
            /// </summary>
            public IManifestEntry ManifestEntry { get; }

            /// <summary>
            /// Get the contact's loaded credential.
            /// </summary>
            public ISecurityContext Credential { get; }

            /// <summary>
            /// Construct a contact entry.
            /// </summary>
            public CredentialEntry(IManifestEntry mentry, ISecurityContext security)
            {
                this.ManifestEntry = mentry;
                // The whole security context is kept, not only its certificate.
                this.Credential = security; // not just the certificate
            }
        }

        /// <summary>
        /// Specialized table entry for a named contact.
        /// There may only be one named contact.
        /// </summary>
        private class ContactEntry
        {
            /// <summary>
            /// Set of collected credentials for this contact. We usually
            /// want to use the most recent one, but we would also like to
            /// be able to trace the set of credentials.
            /// </summary>
            private readonly OrderedSet<CredentialEntry> _credentials;

            /// <summary>
            /// Get the most current security context for the named user if any.
            /// </summary>
            public ISecurityContext Credential => Current?.Credential;

            /// <summary>
            /// Get the current contact reference if any.
            /// </summary>
            public IContactReference Contact => this.Current;

            /// <summary>
            /// Get the most current credential.
            /// There should always be one.
            /// </summary>
            public CredentialEntry Current { get; private set; }

            /// <summary>
            /// Get the parent contact manager.
            /// </summary>
            public DORLERIAContactManager Parent { get; }

            /// <summary>
            /// Get the contact's username.
            /// </summary>
            public string UserName { get; }

            /// <summary>
            /// Construct a new entry.
            /// </summary>
            public ContactEntry(DORLERIAContactManager parent, 
                                string username)
            {
                this.Parent = parent;
                this.UserName = username;
                _credentials = new OrderedSet<CredentialEntry>();
            }

            /// <summary>
            /// Add a manifest entry to the entry set.
            /// </summary>
            /// <param name="mentry">The credential manifest entry (ordinally latest).</param>
            /// <param name="security">The already loaded credential.</param>
            /// <returns>True if the credential was added.</returns>
            public bool Add(IManifestEntry mentry, ISecurityContext security)
            {
                // Every call counts as an addition; a credential is never rejected, so true is
                // always returned.
                bool add = true;
                CredentialEntry current = new CredentialEntry(mentry, security);
                // The add and the current-credential update happen under one lock, so the current
                // entry always matches the last one added to the set.
                lock (_credentials)
                {
                    _credentials.Add(current);
                    // The most recent call wins, whatever the manifest's own ordering; the older
                    // credentials stay in the set for tracing.
                    this.Current = current; // ordinally latest
                }

                if (add)
                {
                    // Reported outside the lock, so trace output never holds up other credential
                    // additions.
                    this.Parent.ReportModified(this);
                }
                return add;
            }
        }

        #endregion
    }
}
