/*
 * Defines the status and result records for an issuing authority's freshness checks, sign results
 * and revocations, and the reports it emits on start, stop, issue and publish. Every report has a
 * timestamp, a severity and an item list that AddItem fills by flattening nested sequences. The
 * certificate reports also carry a name that is fixed at construction.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Attributes;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;

using Common;

namespace QUASADEX.Commands.Security.Results
{
	public class AuthorityFreshnessStatusResult
	{
		public IIdentityReference Identity;
		public ObjectState State;
		public bool IsFresh;
		public bool IsRevoked;
		public bool WasGenerated;
	}

	public class AuthorityFreshnessStatusCollection : RecordSource<AuthorityFreshnessStatusResult>
	{
		public List<AuthorityFreshnessStatusResult> Items = new List<AuthorityFreshnessStatusResult>();

		public override IEnumerable<object> GetRecords() => Items;
	}

	[HtmlConverter("AuthorityResultToHtmlConverter")]
	public class AuthorityFreshnessSignResult
	{
		public object Publication;
		public CatalogAttachResult[] Attachments;
	}

	[HtmlConverter("AuthorityResultToHtmlConverter")]
	public class AuthorityFreshnessRevokeResult
	{
		public int NumberOfAttachmentsDetached;
		public int NumberOfAttachmentsMatched;
	}
}

namespace QUASADEX.Commands.Security.Report
{
	public abstract class AuthorityReport
	{
		public DateTime TimeStamp;
		public LogSeverity Severity;

		public List<object> Items = new List<object>();

		/// <summary>
		/// Recurses into anything that is an IEnumerable&lt;object&gt; and drops nulls. For
		/// example, AddItem(new object[] { "a", null, new List&lt;object&gt; { 1, 2 } }) adds "a",
		/// 1 and 2. A string or a List&lt;int&gt; is not an IEnumerable&lt;object&gt;, so it is
		/// added as one item.
		/// </summary>
		public void AddItem(object argument)
		{
			IEnumerable<object> sequence = argument as IEnumerable<object>;

			if (sequence != null)
			{
				foreach (object element in sequence)
				{
					AddItem(element);
				}
			}
			else if (argument != null)
			{
				Items.Add(argument);
			}
		}
	}

	public abstract class AuthorityCertificateReport : AuthorityReport
	{
		public string ContextIdentifier;
		public readonly string AuthenticatedName;

		public AuthorityCertificateReport(string name)
		{
			AuthenticatedName = name;
		}
	}

	public class AuthorityStartReport : AuthorityReport
	{
	}

	public class AuthorityStopReport : AuthorityReport
	{
	}

	public class AuthorityIssueReport : AuthorityCertificateReport
	{
		private readonly global::Security.ICertificate _certificate;

		public AuthorityIssueReport(string name, global::Security.ICertificate certificate)
			: base(name)
		{
			_certificate = certificate;
		}
	}

	public class AuthorityPublishReport : AuthorityCertificateReport
	{
		public string CatalogURI { get; set; }

		public string KeyIdentifier => Principal.KeyID;

		public global::Security.ISecurityPrincipal Principal { get; }

		public AuthorityPublishReport(string name, global::Security.ISecurityPrincipal principal)
			: base(name)
		{
			// Rejects a null principal up front, which keeps KeyIdentifier from failing on a null
			// reference when it is read later.
			Principal = principal ?? throw new ArgumentNullException();
		}
	}
}
