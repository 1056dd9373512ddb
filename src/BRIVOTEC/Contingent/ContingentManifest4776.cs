/*
 * Reads a contingent manifest from an XML document whose elements live in one fixed namespace,
 * bound to the prefix u for every XPath query. The name, redundancy bounds, endpoints and
 * simulator configuration are each read once, on first access, through Lazy values and then kept,
 * so the XML must be loaded before any of them is read. DisplayName is read afresh on every
 * access. The class also decides whether a signer's certificate belongs to this contingent by the
 * OU in its subject.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Xml;

using System.Security.Cryptography.X509Certificates;

using Common;

using BRIVOTEC.Security;

namespace BRIVOTEC.Contingent
{
	public class ContingentManifest4776 : XmlDocument, IContingentManifest
	{
		public const string ApplicationNamespaceURI = "urn:bralera.com:contingent:4776";

		public ContingentManifest4776()
		{
			this.NM = new XmlNamespaceManager(this.NameTable);
			this.NM.AddNamespace("u", ApplicationNamespaceURI);

			this.Invalidate();
		}

		private Lazy<string> _contingentname;
		private Lazy<int> _minimumredundancy;
		private Lazy<int> _maximumredundancy;
		private Lazy<ContingentSimulatorConfiguration> _simcon;
		private Lazy<string[]> _endpoints;

		public string ContingentName
		{
			get { return this._contingentname.Value; }
		}

		public string DisplayName
		{
			get { return this.ReadString("u:DisplayName", true); }
		}

		public IEnumerable<string> EndPoints
		{
			get { return this._endpoints.Value; }
		}

		public int MaximumRedundancy
		{
			get { return this._maximumredundancy.Value; }
		}

		public int MinimumRedundancy
		{
			get { return this._minimumredundancy.Value; }
		}

		/// <summary>
		/// Fixed at three, whatever the XML contains.
		/// </summary>
		public int MinimumNumberOfNodes
		{
			get => 3;
		}

		protected XmlNamespaceManager NM { get; }

		public ContingentSimulatorConfiguration SimulatorConfiguration
		{
			get { return this._simcon.Value; }
		}

		public string ToDebugString()
		{
			StringBuilder buffer = new StringBuilder();

			using (XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings { Indent = true }))
			{
				this.WriteTo(writer);
			}

			return buffer.ToString();
		}

		/// <summary>
		/// Installs fresh Lazy readers; the XML is not touched until a property is first read.
		/// </summary>
		private void Invalidate()
		{
			this._contingentname = new Lazy<string>(this.ValidateContingentName);
			this._minimumredundancy = new Lazy<int>(ValidateMinimumRedundancy);
			this._maximumredundancy = new Lazy<int>(ValidateMaximumRedundancy);
			this._endpoints = new Lazy<string[]>(() => this.ValidateEndPoints().ToArray());
			this._simcon = new Lazy<ContingentSimulatorConfiguration>(this.ValidateSimCon);
		}

		private ContingentSimulatorConfiguration ValidateSimCon()
		{
			ContingentSimulatorConfiguration simcon = null;

			XmlElement e2 = this.DocumentElement.SelectSingleNode("u:SimulatorConfiguration", this.NM) as XmlElement;

			if (e2 != null)
			{
				simcon = new ContingentSimulatorConfiguration();

				simcon.Arguments = this.ReadString(e2, "@Arguments", true);
				simcon.Executable = this.ReadString(e2, "@Executable", true);
				simcon.RuntimeTypeReference = this.ReadString(e2, "@RuntimeTypeReference", true);
				simcon.WorkingDirectory = this.ReadString(e2, "@WorkingDirectory", true);

				simcon.Parameters = new NameValueCollection();

				// Each child element becomes a parameter keyed by its local name, with its text
				// trimmed. A repeated name overwrites the earlier value.
				foreach (XmlElement e3 in e2.ChildNodes.OfType<XmlElement>())
				{
					simcon.Parameters[e3.LocalName] = e3?.InnerText?.Trim();
				}
			}

			return simcon;
		}

		private int ValidateMinimumRedundancy()
		{
			// A missing attribute gives 2, while a value that is present but not an integer throws
			// ArgumentException.
			return this.ReadInt32("u:Redundancy/@Minimum", true, defaultvalue: 2);
		}

		private int ValidateMaximumRedundancy()
		{
			// A missing attribute gives 5.
			return this.ReadInt32("u:Redundancy/@Maximum", true, defaultvalue: 5);
		}

		private string ValidateContingentName()
		{
			// Not optional: a manifest without ContingentName throws ArgumentException on first
			// access.
			return this.ReadString("u:ContingentName");
		}

		private IEnumerable<string> ValidateEndPoints()
		{
			// The text of each EndPoint element is trimmed and split on spaces, semicolons and
			// commas, and empty pieces are dropped; for example "a, b;c" yields a, b and c. Blank
			// elements are skipped.
			return this.DocumentElement.SelectNodes("u:EndPoint", this.NM)
				.OfType<XmlElement>().Select(u => u.InnerText).Where(u => string.IsNullOrWhiteSpace(u) == false).Select(u => u.Trim()).SelectMany(SplitEndPointList);
		}

		private static IEnumerable<string> SplitEndPointList(string argument)
		{
			return argument.Split(new char[] { ' ', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public bool IsAcceptableNodeSigner(CubeNetPublicKeyInfo publickey)
		{
			bool result = false;

			X509Certificate2 publiccert = publickey.KeyCertificate;

			if (publiccert != null)
			{
				// Matching is ordinal and exact after trimming. With ContingentName alpha, a
				// subject containing OU=alpha is accepted, but OU=Alpha or OU=alpha2 is not. A key
				// without a certificate is rejected.
				string expected = "OU=" + this.ContingentName;

				// Decoding with UseNewLines puts each relative name on its own line, which the
				// split then separates.
				string[] components = publiccert.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines)
					.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

				if (components.Any(c => string.Equals(c.Trim(), expected, StringComparison.Ordinal)) == true)
				{
					result = true;
				}
			}

			return result;
		}

		private string ReadString(string xpath, bool optional = false)
		{
			return this.ReadString(this.DocumentElement, xpath, optional);
		}

		/// <summary>
		/// An element yields its text and an attribute yields its value; any other node kind throws
		/// NotSupportedException. An empty element gives an empty string, which counts as found.
		/// </summary>
		private string ReadString(XmlElement context, string xpath, bool optional = false)
		{
			string result = null;

			XmlNode node = context.SelectSingleNode(xpath, this.NM);

			if (node != null)
			{
				if (node is XmlElement e)
				{
					result = e.InnerText;
				}
				else if (node is XmlAttribute a)
				{
					result = a.Value;
				}
				else
				{
					throw new NotSupportedException();
				}
			}

			// Only absence is an error, and only when the read is not optional; optional reads
			// return null.
			if (result == null && optional == false)
			{
				throw new ArgumentException("E4776-11: XML content " + xpath.Quote() + " was not found.");
			}

			return result;
		}

		private int ReadInt32(string xpath, bool optional = false, int defaultvalue = 0)
		{
			int result = defaultvalue;

			string content = this.ReadString(xpath, optional);

			if (content != null)
			{
				// TryParse overwrites result, but a failed parse throws instead of returning 0.
				if (int.TryParse(content, out result) == false)
				{
					throw new ArgumentException("E4776-12: XML content integer expected.");
				}
			}

			return result;
		}
	}
}
