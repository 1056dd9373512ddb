/*
 * Extension methods on the instruction context that turn shell data into printed output. Most
 * Print methods walk a list of status or result records, build pipe-separated, mostly fixed-width
 * lines tagged with a message code, and send each line or block through ic.Print. A few helpers
 * fetch data first. GetManifestEntry looks up a publication's manifest in the manifest cache, and
 * PrintSearchResult calls it for each manifest header. GetRepositories chooses between explicit
 * repositories and the context's default. TryParseCertificate loads encoded certificate bytes for
 * the detailed repository listing. Nothing is stored here; all state comes from the context and
 * its collections.
 */
namespace DORLERIA.Shell;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

using Common;

using Abstract;
using Collections;
using Collections.Data;
using Changes;
using Manifest;
using Namespaces;
using Publications;
using Publications.Data;
using Repositories;
using Repositories.Data;
using Replication.Data;

using Model;
using Security;

using global::Security.Context;

using DORLERIA.Shell.Data;

using DRATAVEL.Data;
using Communication.Client.WebSocket;

public static class InstructionContextExtensions
{
    public static async Task<IManifestEntry> GetManifestEntry(this IInstructionContext ic, PublicationManifestHeader ph)
    {
        // The cache path has two parts: "~" followed by the base-32 form of the content key, so
        // the same content key always maps to the same path.
        string[] spath = new[] { "~", Common.ByteArrayExtensions.ToBase32(ph.ContentKey) };
        var mentry = await ic.Collections.ManifestCache.GetEntry(spath);
        return mentry;
    }
    /// <summary>
    /// Opens a file stream for access to the indicated file target.
    /// </summary>
    /// <param name="ic">The current instruction context.</param>
    /// <param name="pathspec">A file URI or local path to make accessible.</param>
    /// <param name="mode">The open mode for accessing the specified target.</param>
    /// <param name="access">The access level to be used for accessing the specified target.</param>
    /// <returns>An input stream for access to the requested file (if successful).</returns>
    public static Stream OpenFile(this IInstructionContext ic, PathSpecModel pathspec,
        FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read)
    {
        // The projector is picked by pathspec.IsLocal, and the stream comes from it with the
        // caller's mode and access. The returned stream belongs to the caller, who must dispose
        // it.
        var project = ic.GetProjector(pathspec.IsLocal, false);
        var input = project.OpenFile(pathspec.PathString, mode, access);
        return input;
    }
	/// <summary>
	/// Returns an enumeration of repositories to search for results.
	/// </summary>
	public static IEnumerable<IRepositoryLocator> GetSearchRepositories(this IInstructionContext ic)
    {
        // Ignores the context and returns whatever the RepositoryManager singleton lists as
        // repositories.
        var rlist = RepositoryManager.Instance.GetRepositories();
        return rlist;
    }
    public static IEnumerable<IRepositoryLocator> GetDefaultRepositories(this IInstructionContext ic)
    {
        // OfType drops a null default, so a context without a default repository yields an empty
        // list rather than a list holding null.
        return (new[] { ic.GetRepository() }).OfType<IRepositoryLocator>().ToList();
    }
    public static IEnumerable<IRepositoryLocator> GetRepositories(this IInstructionContext ic,
            IEnumerable<IRepositoryLocator> repositories, bool required = false, bool usedefault = true)
    {
        IEnumerable<IRepositoryLocator> restoring;

        // `?.Any() ?? false` treats both a null and an empty argument as no selection.
        if (repositories?.Any() ?? false)
        {
            restoring = repositories;
        }
        else if (usedefault && (ic.GetRepository(required: required) is IRepositoryLocator defrepo))
        {
            // Reached only when no repositories were given and usedefault is set. required is
            // passed through to GetRepository, and a null default falls through to the empty
            // array.
            restoring = new[] { defrepo };
        }
        else
        {
            //  We have nowhere to pull the data from, so just continue.
            restoring = new IRepositoryLocator[0];
        }
        // Never null: the caller gets the given repositories, a one-element default, or an empty
        // array.
        return restoring;
    }
    public static void PrintRepositoryStatus(this IInstructionContext ic, IEnumerable<RepositorySessionStatus> sessions)
    {
        // Passing required: false means a missing default only leaves every row unmarked.
        var currepo = ic.GetRepository(required: false);
        foreach(var rss in sessions)
        {
            var isdefault = rss.Location == (currepo?.Location);
            var mline = new StringBuilder();
            mline.Append("D4831-08: (");
            // The status glyph is "*" for the connected default, "x" for another connected
            // repository and "o" when not connected, followed by "$" if client certificates are
            // accepted. A connected default that accepts certificates prints "(*$) ".
            mline.Append(rss.IsConnected ? (isdefault ? "*" : "x") : "o");
            mline.Append(rss.AcceptsClientCertificates ? "$" : " ");
            mline.Append(") ");
            // PadRight pads but does not truncate, so a host name longer than 30 characters pushes
            // the later columns right.
            mline.Append(rss.HostName.PadRight(30));
            mline.AppendFormat("|{0,-12}", rss.ServerVersion);
            mline.Append("|" + rss.DisplayName);
            ic.Print(mline.ToString());
        }
    }
    public static void PrintRepositoryStatus(this IInstructionContext ic, IEnumerable<RepositoryMonitorStatus> slist, bool showmanifest = false)
    {
        var currepo = ic.GetRepository(required: false);
        foreach(var rms in slist)
        {
            var isdefault = rms.Location == (currepo?.Location);
            var mline = new StringBuilder();
            // A monitor record without a session gets an empty RepositorySessionStatus, so the
            // reads below take that record's defaults instead of dereferencing null.
            var rss = rms.Session ?? new RepositorySessionStatus();
            var hostname = rss.HostName;
            var loc = rss.Location;
            mline.Append("D4807-02: (");
            mline.Append(rss.IsConnected ? (isdefault ? "*" : "x") : "o");
            mline.Append(rss.AcceptsClientCertificates ? "$" : " ");
            // The manifest status goes in as its integer value inside the parentheses. A connected
            // non-default repository with certificates and status 2 prints "(x$2) ".
            mline.Append((int)rms.ManifestStatus);
            mline.Append(") ");
            mline.Append(rms.HostName.PadRight(30));
            // Connected rows show version, protocol, display name, access and user. Other rows
            // show only the connect error message, which is empty when ConnectError is null.
            if (rss.IsConnected)
            {
                mline.AppendFormat("|{0,-12}", rss.ServerVersion);
                mline.AppendFormat("|{0,-5}", rss.EndpointProtocol);
                mline.AppendFormat("|{0,-36}", rms.DisplayName);
                mline.AppendFormat("|{0,-8}", rss.GeneralAccess);
                mline.AppendFormat("|{0}", rss.UserName);
            }
            else
            {
                mline.AppendFormat("|{0}", rms.ConnectError?.Message);
            }
            // Unconnected repositories are printed at Warning severity so they stand out from
            // connected ones.
            ic.Print(mline.ToString(), rss.IsConnected ? LogSeverity.Information : LogSeverity.Warning);
            // Details are printed only on request, and never for a session without a host name.
            if (showmanifest && (hostname is not null))
            {
                ic.Print(rss.ToDebugString());
                // TryParseCertificate returns null for missing or unloadable bytes, so this block
                // is skipped instead of stopping the listing.
                var secctx = TryParseCertificate(ic, rss.Certificate);
                if(secctx is not null)
                {
                    var x509coll = secctx.GetX509CertificateCollection();
                    if(x509coll is not null)
                    {
                        var x509mr = secctx.GetX509Certificate2();
                        if (x509mr is not null)
                        {
                            ic.Print((new { secctx.UserName, x509mr.Subject, x509mr.SerialNumber,
                                hash = x509mr.GetCertHashString(),
                                algo = x509mr.GetKeyAlgorithm(),
                                istrust = secctx.IsTrustedName }).ToDebugString());
                            ic.Print("D5072-23: repository certificate chain:");
                            ic.Print(secctx.GetX509CertificateCollection().ToDebugString());
                        }
                    }
                }
                // Blocks on the asynchronous trust lookup for the repository location with a
                // Confirmed relation. The manifest prints only if that returns an entry holding a
                // publication manifest.
                if (ic.Collections.Trust.Lookup(loc, TrustRelation.Confirmed).Result is IManifestEntry me &&
                    (me.Manifest is IPublicationManifest manifest))
                {
                    ic.Print("D5072-24: repository manifest:");
                    ic.Print(manifest.ToDebugString());
                }
            }
        }
    }
    public static void PrintRepositorySettings(this IInstructionContext ic, IEnumerable<RepositorySettings> settings)
    {
        foreach(var rstat in settings)
        {
            var mline = new StringBuilder();
            mline.Append("D4981-08: ");
            // Each column has a fixed width. SearchFeatures is shown in hex, so a value of 26
            // prints as "   1A".
            mline.AppendFormat("{0,-50}", rstat.Location);
            mline.AppendFormat("|{0}", rstat.CanWrite ? "W" : "R");
            mline.AppendFormat("|{0,5}", rstat.SearchPriority);
            mline.AppendFormat("|{0,5:X}", rstat.SearchFeatures);
            // A null StorageKey leaves the last column empty.
            mline.AppendFormat("|{0}", rstat.StorageKey?.To7String());
            ic.Print(mline.ToString());
        }
    }
    private static ISecurityContext TryParseCertificate(this IInstructionContext ic, byte[] encoded)
    {
        ISecurityContext result = null;

        // Null input returns null without attempting a load.
        if(encoded != null)
        {
            try
            {
                // The memory stream is disposed when the try block ends, after LoadCertificate has
                // read it.
                using var M = new MemoryStream(encoded);
                result = ic.Certificates.LoadCertificate(M);
            }
            catch(Exception X)
            {
                // Any load exception is logged as a warning and swallowed; the caller only sees a
                // null result.
                Log.CreateWarning().WithHeader("E5014-05: certificate loading failed: " + X.Message).WithExceptionData(X).Submit();
            }
        }
        return (result);
    }
    public static void PrintPublicationResults(this IInstructionContext ic, PublicationResultCollection prcol)
    {
        // Top-level results print without a prefix. Each announcement then gets a header and its
        // own results indented by four spaces.
        ic.PrintPublicationResults(prcol.Results);
        // A null Notifications list is treated as empty.
        foreach (var a in prcol.Notifications ?? Enumerable.Empty<AnnouncementResult>())
        {
            ic.Print($"  D5104-12: announcement {a.PublicationIdentifier.Quote()} result:");
            ic.PrintPublicationResults(a.Results, "    ");
        }
    }
    public static void PrintPublicationResults(this IInstructionContext ic, IEnumerable<PublicationResult> prlist,
        string prefix = null)
    {
        prefix = prefix ?? string.Empty;

        foreach (PublicationResult pr in prlist)
        {
            // The prefix is joined into the format string itself, so callers pass plain spaces, as
            // the collection overload does.
            ic.Print(string.Format(prefix + "D4523-01: {0}|{1}|{2}", pr.ContentKey.To20String(), pr.ContentType, pr.Index));
            foreach (var pbind in pr.Bindings)
            {
                // The disposition is padded to 17 characters. The time uses the "u" universal
                // sortable pattern, and the last column joins the repository URI with the anchor
                // key.
                ic.Print(string.Format(prefix + "D4523-02: {0}|{1}|{2}", pbind.Disposition.ToString().PadRight(17),
                    pbind.PublicationTime.ToString("u"), pbind.RepositoryURI.Combine(pbind.AnchorKey.To20String())));
            }
            // Null Signatures is treated as empty. Signature lines get one extra leading space so
            // they nest under their binding lines.
            foreach (var ps in pr.Signatures ?? new List<PublicationSignature>())
            {
                ic.Print(string.Format(prefix + " D4523-03: {0}|{1}", ps.Disposition.ToString(), ps.UserName));
            }
        }
    }
    /// <summary>
    /// Prints a publication status record with its references and history.
    /// </summary>
    /// <param name="ic">The current instruction context.</param>
    /// <param name="psr">A publication status record.</param>
    public static void PrintPublicationRecord(this global::DORLERIA.Shell.Abstract.IInstructionContext ic, PublicationStatusRecord psr)
    {
        var sb = new StringBuilder();

        // One header line is followed by one line per reference and one per history event. All of
        // them are collected in one builder and printed in a single call.
        sb.AppendLine($"D5105-03: {psr.ManifestKind,-24}|{psr.ModifiedTime:yyyy-MM-dd hh:mm}|{psr.PublicationIdentifier}");
        foreach (var pr in psr.References)
        {
            sb.AppendLine($"D5105-04: {pr.Relation,-24}|{pr.PublicationIdentifier}");
        }
        foreach (var phr in psr.History)
        {
            sb.AppendLine($"D5105-05: {phr.EventKind,-24}|{phr.EventTime:yyyy-MM-dd hh:mm}|{phr.Actor}");
        }
        ic.Print(sb.ToString());
    }
    /// <summary>
    /// Reports the results of a publication search.
    /// </summary>
    /// <param name="ic">Our shell context.</param>
    /// <param name="sresult">A repository search result record.</param>
    public static async Task PrintSearchResult(this IInstructionContext ic, PublicationSearchResult sresult,
        bool extended = false)
    {
        IPublicationManifest manifest = null;

        foreach (var m in sresult.Manifests)
        {
            // Headers whose manifest entry is missing, or is not a publication manifest, print
            // nothing.
            if (await ic.GetManifestEntry(m) is IManifestEntry me && (me.Manifest is IPublicationManifest pm))
            {
                manifest = pm;
                // Takes the first signer's user name, or null when there are no signatures, which
                // leaves that column blank.
                var signername = m.Signatures.Select(s => s.UserName).FirstOrDefault();
                // Keys are shortened with To7String, and a null publication key leaves its column
                // empty.
                ic.Print(string.Format("  D4523-09: {0,-20}|{1}|{2}|{3}|{4,-30}|{5,-30}",
                    manifest.Template, m.ContentKey.To7String(), m.PublicationKey?.To7String(), m.PublicationTime.ToString("yyyy-MM-dd HH:mm"),
                    manifest.DisplayName, signername));
                if (extended)
                {
                    ic.Print(manifest.ToDebugString());
                }
            }
            // Clearing manifest at the end of each pass keeps one header's manifest from carrying
            // over to the next.
            manifest = null;
        }
    }
    public static void PrintCollectionStatus(this IInstructionContext ic, IEnumerable<CollectionMountStatus> slist)
    {
        foreach (var cm in slist)
        {
            // There are seven flag columns in the order A, L, M, R, P, H, then W or R. A local,
            // persistent, writable collection shows " L  P W".
            ic.Print(string.Format("  |{0}{1}{2}{3}{4}{5}{6}|{7,5}|{8,-10}|{9,-40}|{10,-36}",
                cm.IsApplication ? "A" : " ", cm.IsLocal ? "L" : " ", cm.HasManifest ? "M" : " ", cm.IsReplicated ? "R" : " ",
                cm.IsPersistent ? "P" : " ", cm.IsHidden ? "H" : " ", cm.IsWritable ? "W" : "R",
                cm.ID, cm.State, cm.FileName, cm.CollectionURI));
        }
    }
    public static void PrintMountTable(this IInstructionContext ic, IEnumerable<MountTableRecord> mtab)
    {
        var mtsb = new StringBuilder();

        // Count() enumerates mtab once before the loop, so the sequence is walked twice.
        mtsb.AppendLine("D4940-01: mount table listing " + mtab.Count().ToString() + " record(s):");
        foreach (var mte in mtab)
        {
            string targetpath;      //  The string to show as the target location for a mount.
            // Mount states not listed in the switch keep "(unspecified)" as their target.
            string cputarget = "(unspecified)";

            // The URI is cut to its first 30 characters, so a 45-character URI shows only the
            // first 30.
            targetpath = (30 < mte.CollectionURI.Length) ? mte.CollectionURI.Substring(0, 30) : mte.CollectionURI;
            // Attached, Locked and Origin mounts show their mount path, and Error mounts show
            // their error message.
            switch (mte.MountState)
            {
                case MountState.Attached:
                case MountState.Locked:
                case MountState.Origin:
                    cputarget = mte.MountPath;
                    break;
                case MountState.Error:
                    cputarget = mte.ErrorMessage;
                    break;
            }
            cputarget = (30 < cputarget.Length) ? cputarget.Substring(0, 30) : cputarget;
            // A null Repositories list leaves the last column empty.
            mtsb.AppendFormat("D4939-02: {0,-30}|{1,-10}|{2,-12}|{3,-30}|{4}",
                    targetpath, mte.MountMode, mte.MountState, cputarget, mte.Repositories?.ToSeparatorList());
            mtsb.AppendLine();
        }
        ic.Print(mtsb.ToString());
    }
    /// <summary>
    /// Reports the status of all workspace-enabled collections whose name matches
    /// the supplied prefix filter.
    /// </summary>
    /// <param name="ic">The current operating context.</param>
    /// <param name="rlist">An enumeration of one or more collection replication status records.</param>
    public static void PrintReplicationStatus(this IInstructionContext ic, IEnumerable<CollectionReplicationStatus> rlist)
    {
        foreach (var rs in rlist)
        {
            // The count column is empty when Publications is null, and publisher lines are printed
            // only when the list exists.
            ic.Print(string.Format("  D4522-05: {0}|{1}", rs.Publications?.Count, rs.CollectionURI));
            if (rs.Publications is not null)
            {
                ic.PrintPublisherStatus(rs.Publications);
            }
        }
    }
    /// <summary>
    /// Reports the status of any publishing repositories linked to a collection.
    /// </summary>
    /// <param name="ic">The current operating context.</param>
    /// <param name="publications">An enumerable of collection publisher status records.</param>
    public static void PrintPublisherStatus(this IInstructionContext ic, IEnumerable<CollectionPublisherStatus> publications)
    {
        foreach (var pubrs in publications)
        {
            // Enabled publishers show "·" and disabled ones "-". Both timestamps use a 24-hour
            // clock.
            ic.Print(string.Format("  D4522-06: {0}|{1,-10}|{2}|{3}|{4}",
                pubrs.IsEnabled ? "·" : "-", pubrs.State, pubrs.LastReplicatedRTS.ToString("yyyy-MM-dd HH:mm:ss"),
                pubrs.LastReceivedAT.ToString("yyyy-MM-dd HH:mm:ss"), pubrs.RepositoryURI));
        }
    }
    /// <summary>
    /// Renders a debug message for the indicated collection of account status records.
    /// </summary>
    /// <param name="slist">A collection of user status records.</param>
    /// <param name="showmanifest">If true, the manifests are displayed for each user.</param>
    /// <param name="showcertificate">If true, the certificate is displayed for each user.</param>
	public static void PrintUserStatus(this IInstructionContext ic, IEnumerable<UserStatus> slist,
        bool showmanifest = false, bool showcertificate = false)
	{
        ISecurityContext cred;

        foreach(var us in slist)
        {
            // Two flag characters: "$" for a private key and "@" for the default user. A default
            // user without a key shows "-@".
            var attrib = (us.HasPrivateKey ? "$" : "-") + (us.IsDefault ? "@" : "-");
            ic.Print(string.Format("  |{0}|{1,-30}|{2}|{3}", attrib, us.DisplayName ?? "(unavailable)",
                    us.KeyIdentifier?.To20String(), us.UserName));
            // Because of the &&, the credential is read and assigned only when showcertificate is
            // true.
            if (showcertificate && (cred = us.Credential) is not null)
            {
                ic.Print(cred.ToDebugString());
            }
            IPublicationManifest manifest;
            // A synchronous trust lookup by user name. The manifest prints only when both an entry
            // and its manifest are present.
            if(showmanifest && ((ic.Collections.Trust.TryLookup(us.UserName) is IManifestEntry me &&
                (manifest = me.Manifest) is not null)))
            {
                ic.Print(manifest.ToDebugString());
            }
        }
    }
	public static async Task PrintMessages(this IInstructionContext ic, MessageResultCollection mcol, bool showmanifest = false)
	{
		foreach (var mresult in mcol.Messages)
		{
			var senderupn = mresult.SignerUserName;
            var mentry = await ic.Collections.ManifestCache.GetSearchEntry(mresult.ContentKey);
            //  Locate the publishing user, if possible.  This is handy if we can't read
            //  the message because we don't have access to it.
			IManifestEntry uentry;
			// A failed signer lookup does not stop the listing. It is logged, uentry becomes null,
			// and the sender column falls back to the "manifest unavailable" text.
			try
			{
				uentry = await ic.Collections.Trust.Lookup(senderupn, Security.TrustRelation.Trusted);
			}
			catch (Exception X)
			{
                // The exception is pruned before logging, so the header names the pruned
                // exception's type and message.
                X = X.PruneToSignificant();
				Log.CreateWarning().WithHeader($"W4531-03: signer {senderupn.Quote()} lookup failed [{X.GetType().Name}]: {X.Message}")
					.WithData(X).Submit();
				uentry = null;
			}
            ic.Print(string.Format("  |{0}|{1,8}|{2,-30}|{3}",
                mresult.ContentKey.To7String(), mresult.PublicationKey?.To7String(),
                mentry.Manifest?.DisplayName,
                uentry?.Manifest?.DisplayName ?? $"(user {senderupn.Quote()} manifest unavailable)"));
            if (showmanifest && mentry.Manifest is not null)
            {
				ic.Print(mentry.Manifest.ToDebugString());
            }
			uentry = null;
		}
	}
    public static void PrintChangeSet(this IInstructionContext ic, ChangeSet cset)
    {
        // Printing starts at depth 0, so top-level elements have no indent.
        PrintChangeContainer(ic, cset, 0);
    }
    private static void PrintChangeContainer(IInstructionContext ic, IChangeContainer c, int depth)
    {
        // Indentation is one space per nesting level.
        var ss = new string(' ', depth);

        foreach (var e in c.Elements)
        {
            // Only stream content has a file size; other elements leave the size column empty.
            var sc = e.Content as IStreamContent;
            ic.Print(string.Format("{0,-40}|{1,-10}|{2,10}|{3}", ss + e.Name, e.Kind, sc?.FileSize?.ToString() ?? "", e.R.Author));
            // An element whose kind reports a container must also implement IChangeContainer, or
            // the cast throws. Children are printed one level deeper.
            if (e.Kind.IsContainer())
            {
                PrintChangeContainer(ic, (IChangeContainer)e, depth + 1);
            }
        }
    }
    public static void PrintWebSocketClientMD(this IInstructionContext ic, IEnumerable<WebSocketClientMD> enumerable)
    {
        ic.Print("  D4557-03: web-socket pool status:");
        foreach (var ws in enumerable)
        {
            ic.Print(string.Format("  D4557-04: {0,-10}|{1}", ws.Disposition, ws.Location));
        }
    }
    public static void PrintLockEntries(this IInstructionContext ic, IEnumerable<ILockEntry> entries)
    {
        ic.Print("  D4609-31: workspace lock status:");
        foreach(var le in entries)
        {
            ic.Print($"  D4609-32: {le.Path}");
        }
    }
    public static void PrintPolicies(this IInstructionContext ic, ISecurityContext actor, IEnumerable<RetentionPolicyStatus> policies)
    {
        // The header names the quoted user whose retention policies follow.
        ic.Print($"  D4740-01: user {actor.UserName.Quote()} policy listing:");
        foreach (var p in policies)
        {
            // Each line shows a short policy key, the active byte count right-aligned in 10, the
            // storage group and the origin.
            ic.Print(string.Format("  D4740-02:{0}|{1,10}|{2,-16}|{3}", p.PolicyKey.To7String(), p.BytesActive, p.StorageGroup, p.Origin));
        }
    }
}
