namespace DORLERIA.Collections
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml;

    using Common;
    using DORLERIA.Changes;
    using DORLERIA.Diagnostics;
    using DORLERIA.Extensions;
    using DORLERIA.FileSystems;
    using DORLERIA.Interfaces;
    using DORLERIA.Content;
    using DORLERIA.Security;
    using global::Security.Context;

    /// <summary>
    /// Makes installations for collections inventory.
    /// </summary>
    public class InventoryInstaller
    {
        #region Diagnostics

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString() => this.GetType().Name;

        /// <summary>
        /// Gets verbose mode trace flag.
        /// </summary>
        protected bool Verbose
        {
            // Either the inventory or the workspace verbose flag turns tracing on.
            get => ClassTrace.IsTraceEnabled(typeof(DORLERIAInventoryVerboseTraceFlag))
                || ClassTrace.IsTraceEnabled(typeof(DORLERIAWorkspaceVerboseTraceFlag));
        }

        /// <summary>
        /// Write trace message if condition is met.
        /// </summary>
        /// <param name="condition">Condition to test.</param>
        /// <param name="message">Message format.</param>
        /// <param name="data">Optional data.</param>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Trace(condition, LogSeverity.Trace, message, data);
            }
        }

        /// <summary>
        /// Write trace message if condition is met.
        /// </summary>
        /// <param name="condition">Condition to test.</param>
        /// <param name="severity">Log entry severity.</param>
        /// <param name="message">Message format.</param>
        /// <param name="data">Optional data.</param>
        protected void Trace(bool condition, LogSeverity severity, 
            string message, params object[] data)
        {
            if (condition)
            {
                Log
                    .Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// Write warning message if condition is met.
        /// </summary>
        /// <param name="condition">Condition to test.</param>
        /// <param name="message">Message format.</param>
        /// <param name="data">Optional data.</param>
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log
                    .CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        #endregion

        #region Management

        /// <summary>
        /// Gets file system projector.
        /// </summary>
        public IFileSystemProjector FS { get; }

        /// <summary>
        /// Create inventory installer.
        /// </summary>
        /// <param name="fs">File system projector.</param>
        public InventoryInstaller(IFileSystemProjector fs)
        {
            FS = fs ?? throw new ArgumentNullException(nameof(fs));
        } // public InventoryInstaller(...IFileSystemProjector fs)
    
        #endregion

        #region Capability

        /// <summary>
        /// Register default groups.
        /// </summary>
        public void RegisterDefaultGroups()
        {            
            ChangeSet cset;
            string[] names = { "anonymous", "public" };
            {
                // All default groups go into one change set, written once, and only when at least
                // one group was missing.
                cset = ChangeSetFactory.CreateChangeSet();
                foreach (var name in names)
                {
                    RegisterDefaultGroup(cset, name);
                }

                if (cset.IsEmpty == false)
                {
                    FS.IO.Write(cset);
                }
            }
        } // RegisterDefaultGroups(...)

        /// <summary>
        /// Register user entry.
        /// </summary>
        /// <param name="security">Security context.</param>
        public void Register(ISecurityContext security)
        {
            // A null security context throws here, before any inventory path is built.
            Trace(this.Verbose, "R4922-11: register security " + security.UserName.Quote() + "...");

            var username = security.UserName;
            var basedir = "contacts/" + username;
            var targ = basedir + "/certificate.cer";
            var cert = security.GetEncodedCertificate();
            bool rewrite;
            Stream raw;
            Change curr;

            // A missing contact folder forces the certificate to be written without checking for
            // an old one.
            if (FS.IO.Exists(basedir) == false)
            {
                // -- no contact yet registered!
                rewrite = true;
            }
            else if ((curr = FS.IO.GetStats(targ)) != null && 
                    curr.Kind == Template.File && 
                    curr.Content is IStreamContent currfile)
            {
                // -- test sha256sum.
                rewrite = (ByteArrayComparer.CompareS(cert.ToSHA256(), currfile.OriginalDigest) != 0);
            }
            else
            {
                // A target that is missing, not a file, or has no stream content is overwritten.
                rewrite = true;
            }

            if (rewrite == true)
            {
                Trace(this.Verbose, "M4378-14: inventory write " + targ.Quote() + " ...");

                using (raw = FS.OpenFile(targ, FileMode.Create, FileAccess.ReadWrite))
                {
                    raw.Write(cert);
                }
            }

            var maniurl = basedir + "/manifest.xml";
            // An existing manifest is never replaced, even when the certificate was rewritten.
            if (FS.IO.Exists(maniurl) == false)
            {
                Trace(this.Verbose, "M4441-14: inventory write " + maniurl.Quote() + " ...");

                using (raw = FS.OpenFile(maniurl, FileMode.Create, FileAccess.ReadWrite))
                {
                    this.GenerateDefaultUserManifest(raw, security);
                }
            }
        } // public void Register(ISecurityContext security)

        /// <summary>
        /// Generate default user manifest.
        /// </summary>
        /// <param name="s">Output target stream.</param>
        /// <param name="security">User security context.</param>
        private void GenerateDefaultUserManifest(Stream s, ISecurityContext security)
        {
            var ns = "quasadex:schema:manifest";

            // Disposing the writer closes the open UserManifest element and flushes into the
            // stream before the caller's using block closes it.
            using (var xw = XmlWriter.Create(s, new XmlWriterSettings { Indent = true }))
            {
                xw.WriteStartElement("UserManifest", ns);
                xw.WriteElementString("UPN", security.UserName);
                xw.WriteElementString("CommonName", security.CommonName);
            }
        }

        /// <summary>
        /// Register default group.
        /// </summary>
        /// <param name="cset">Changeset to commit changes into.</param>
        /// <param name="name">Group name.</param>
        private void RegisterDefaultGroup(ChangeSet cset, string name)
        {
            string[] path;
            {
                path = new string[] { "contacts", name, "manifest.xml" };
            }

            Change change;
            MemoryStream ms;
            // Existing group manifests are left untouched, so running this again adds nothing to
            // the change set.
            if (FS.IO.Exists(path) == false)
            {
                ms = new MemoryStream();
                using (XmlWriter xw = XmlWriter.Create(ms, new XmlWriterSettings
                {
                    Indent = true,
                    CloseOutput = false
                }))
                {
                    xw.WriteStartElement("GroupManifest");
                    xw.WriteElementString("GroupURI", "quasadex:group:built-in:" + name);
                    xw.WriteElementString("CommonName", name);
                    xw.WriteEndElement();
                }

                // The stream is not rewound here.
                var content = new AdHocStreamContent(ms, owner: false);
                // The change is created for the bare file name and then placed under
                // "contacts/<name>" using the first two path segments.
                change = ChangeSetFactory.File("manifest.xml", content).PrependPath(path.Take(2), default);
                cset.AddElement(change);
            }
        }

        #endregion
    }
}
