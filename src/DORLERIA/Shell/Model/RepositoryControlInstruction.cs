/*
 * Parses and runs the repository-control shell command, which covers repository access status,
 * access-control changes and voucher (top-up) transactions. Parse walks the tokens through a small
 * state machine and fills the model, and ExecuteAsync dispatches on Action. Access-control and
 * voucher actions both build an XML request, serialize it with EncodeXmlDocument and register it
 * as a manifest through the repository's ISubscriptionService. The reply is decoded back into XML.
 * Voucher replies are checked and their usage figures copied into this object's read-only
 * properties, which the inquiry then prints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Threading.Tasks;
using System.IO;
using DORLERIA.Shell;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Abstract;
using DORLERIA.Validation;
using DORLERIA.Exceptions;
using DRATAVEL.Data;
using DRATAVEL.Converters;
using Common;
using Common.Xml;
using Security.Context;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;

namespace DORLERIA.Shell.Model
{
	[CommandName("repository-control", "rc")]
	public class RepositoryControlInstruction : InstructionModelAsync
	{
		/// <summary>
		/// Defaults to "status" from the constructor; each action switch in Parse overwrites it, so
		/// the last one given wins.
		/// </summary>
		public string Action{get;set;}

		public string ActorUserName{get;set;}

		public long CapacityLimit{get;private set;}

		/// <summary>
		/// Kept as the raw token and written unchanged into voucher requests.
		/// </summary>
		public string CapacityRequested{get;set;}

		public long CapacityPurchased{get;private set;}

		public long CapacityUsed{get;private set;}

		public string ErrorMessage{get;private set;}

		/// <summary>
		/// Parsed with CapacityConverter.ParseQuota for access-control documents but written as the
		/// raw text into voucher requests.
		/// </summary>
		public string QuotaRequested{get;set;}

		public long QuotaLimit{get;private set;}

		public long QuotaPurchased{get;private set;}

		public long QuotaUsed{get;private set;}

		/// <summary>
		/// A set, so repeating -gr or -gw adds the privilege only once; it accumulates across
		/// switches, so -gr -gw requests both.
		/// </summary>
		public HashSet<AccessPrivilege> Privileges{get;}

		public List<PermissionLevel> Permissions{get;}

		public IRepositoryLocator Repository{get;set;}

		public XmlDocument ResponseDom{get;private set;}

		public List<string> UserNames{get;set;}

		public string VoucherCode{get;set;}

		public int VoucherID{get;private set;}

		public RepositoryControlInstruction()
		{
			this.Action = "status";
			this.UserNames = new List<string>();
			this.Privileges = new HashSet<AccessPrivilege>();
			this.Permissions = new List<PermissionLevel>();
		}

		/// <summary>
		/// repository-control|rc
		///	[-a actor] [-v] [-r repository-name|Url] [action options] [user-names]
		/// </summary>
		/// <param name="tokens"></param>
		/// <returns></returns>
		public static RepositoryControlInstruction Parse(IEnumerable<string> tokens)
		{
			// State 0 reads switches and user names; states 1 to 5 mean the previous switch
			// expects a value, which the next token supplies before returning to 0. If the tokens
			// end in one of those states, the value is simply left unset.
			int state = 0;
			var model = new RepositoryControlInstruction();

			foreach(var token in tokens)
			{
				switch(state)
				{
				case 0:

					switch(token)
					{
					case "-a":
						state = 2;
						break;

					case "-c":
					case "--voucher-code":
						state = 3;
						break;

					case "-ga":
						model.Action = "grant";
						// -ga requests Read access plus the All permission level, while -gr and
						// -gw only add a privilege.
						model.Privileges.Add(AccessPrivilege.Read);

						model.Permissions.Add(PermissionLevel.All);
						break;

					case "-gr":
						model.Action = "grant";
						model.Privileges.Add(AccessPrivilege.Read);
						break;

					case "-gw":
						model.Action = "grant";
						model.Privileges.Add(AccessPrivilege.Write);
						break;

					case "-g-":
						model.Action = "revoke";
						break;

					case "-g?":
					case "--access-inquiry":
						model.Action="inquire";
						break;

					case "-q":
					case "-qq":
					case "--quota":
						state = 1;
						break;

					case "-qc":
					case "--capacity":
						state = 4;
						break;

					case "-qi":
					case "-q?":
					case "--voucher-inquiry":
						model.Action="voucher-inquiry";
						break;

					case "-qu":
					case "-q+":
					case "--voucher-push":
						model.Action="voucher-push";
						break;

					case "-qs":
					case "--voucher-setup":
						model.Action="voucher-setup";
						break;

					case "-r":
					case "--repository":
						state = 5;
						break;

					case "-v":
						model.Verbose = true;
						break;

					default:
						// Any token that is not a switch must be "*" or a valid user or group
						// name; for example "-gr *" grants Read to the entry named "*".
						if(token=="*" || UserNameValidator.IsValidUserName(token) || UserNameValidator.IsValidGroupName(token))
						{
							model.UserNames.Add(token);
						}
						else
						{
							throw new ArgumentException("E4937-17: repository control argument "+token.Quote()+" was not accepted, qualified username expected.");
						}
						break;
					}

					break;

				case 1:
					model.QuotaRequested = token;
					state = 0;
					break;

				case 2:
					model.ActorUserName = token;
					state = 0;
					break;

				case 3:
					model.VoucherCode = token;
					state = 0;
					break;

				case 4:
					model.CapacityRequested = token;
					state = 0;
					break;

				case 5:
					// Resolved immediately through the shared repository manager; when -r is
					// absent, each Execute method falls back to the context's current repository.
					model.Repository = InstructionModelAsync.RM.GetRepositoryLocator(token);
					state = 0;
					break;

				}
			}

			return model;
		}

		public override async Task ExecuteAsync(IInstructionContext ic)
		{
			switch(this.Action)
			{
			case null:
				throw new ArgumentException($"E4937-19: repository control action required.");

			case "status":
				// The voucher inquiry runs only when the status check reports write or owner
				// access; otherwise only the access line is printed.
				if(await ExecuteStatus(ic)) await ExecuteVoucherInquiry(ic);
				break;

			case "grant":
			case "revoke":
			case "inquire":
				await ExecuteAccessControl(ic);
				break;

			case "voucher-push":
				await ExecuteVoucherPush(ic);
				break;

			case "voucher-inquiry":
				await ExecuteVoucherInquiry(ic);
				break;

			case "voucher-setup":
				await ExecuteVoucherSetup(ic);
				break;

			case "voucher-options":
				await ExecuteVoucherOptions(ic);
				break;

			default:
				throw new ArgumentException($"E4937-19: repository control action {this.Action.Quote()} was not supported.");
			}

			return;
		}

		async Task ExecuteAccessControl(IInstructionContext ic)
		{
			// The second argument requires a security context, so an unresolved actor stops the
			// command before any request is built.
			var security = ic.GetSecurity(this.ActorUserName, true);
			var repository = this.Repository ?? ic.GetRepository(null, required:true);

			// The whole user list becomes one document, so a single request carries all the
			// grants, revokes or inquiries.
			var qdom = CreateAccessControlDom();
			var domencoded = EncodeXmlDocument(qdom);

			var sparam = new SubscriptionParameters();
			sparam.Action = "register";
			sparam.ContentType = "cube/acl-4937-05";
			sparam.Content = domencoded;

            Trace(this.Verbose, "M4938-06: access-control request document:", qdom.OuterXml);

            repository.GetRepositoryService<ISubscriptionService>(out var sservice, security);

			var sresult = await sservice.RegisterManifest(sparam);

			// A missing or unreadable reply yields null, and ResponseDom then keeps whatever value
			// it had before.
			var rdom = AccessControlParseResponse(sresult.Content);

			if(rdom!=null)
			{
                Trace(this.Verbose, "M4938-06: access-control response document:", rdom.OuterXml);
                this.ResponseDom = rdom;
            }

            return;
		}

		/// <summary>
		/// Decode the access control response document.
		/// </summary>
		XmlDocument AccessControlParseResponse(byte[] content)
		{
			// Unlike DecodeXmlDocument, parse failures here are caught and reported as a warning,
			// so a malformed reply does not fail the command.
			if(content!=null)
			{
				try
				{
					using(var output = new MemoryStream(content))
					{
						var dom = new XmlDocument();
						dom.PreserveWhitespace = true;
						dom.Load(output);
						return dom;
					}
				}
				catch(Exception e)
				{
					Warning(true, "W5004-21: access control response parsing error.", e);
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Create the Access Control document (acl.xml).
		/// </summary>
		XmlDocument CreateAccessControlDom()
		{
			// Produces an AccessControl root with one child per user name, named after Action
			// (grant, revoke or inquire), carrying name and the optional quota, access and
			// permissions attributes; with no user names the root is empty.
			XmlElement root, element;

			var dom = new XmlDocument();
			root = dom.CreateElement("AccessControl");
			dom.AppendChild(root);

			foreach(var username in this.UserNames)
			{
				element = dom.CreateElement(this.Action);
				element.SetAttribute("name", username);

				if(this.QuotaRequested != null)
				{
					// Parsed once per user; an unparsable quota throws here, before anything is
					// sent.
					var quota = CapacityConverter.ParseQuota(this.QuotaRequested);
					element.SetAttribute("quota", quota.ToString());
				}

				if(this.Privileges.Any())
				{
					element.SetAttribute("access", this.Privileges.ToSeparatorList());
				}

				if(this.Permissions.Any())
				{
					element.SetAttribute("permissions", this.Permissions.ToSeparatorList());
				}

				root.AppendChild(element);
			}

			return dom;
		}

		async Task<bool> ExecuteStatus(IInstructionContext ic)
		{
			var repository = (this.Repository ?? ic.GetRepository(null, required:true));
			var security = ic.GetSecurity(this.ActorUserName, true);

			var status = await repository.GetStatus(security);

			// A null status or a disconnected one is treated alike; the status error, if any,
			// becomes the inner exception.
			if(status==null || !status.IsConnected)
			{
				throw new NotSupportedException("E4980-08: repository "+repository.Location.Quote()+" status unavailable.", status?.Error);
			}

			// A missing GeneralAccess reads as "no", and the value is lower-cased so the switch
			// below matches regardless of the server's casing.
			var generalaccess = status.GeneralAccess ?? "no";
			generalaccess = generalaccess.ToLower();
			if(security == null)
			{
				ic.Print("S4959-02: anonymous has "+generalaccess+" access on "+repository.Location.Quote()+".");
			}
			else
			{
				ic.Print("S4959-02: user "+security.UserName.Quote()+" has "+generalaccess+" access on "+repository.Location.Quote()+".");
			}

			// Only "write" and "owner" count as enough access to continue with the voucher
			// inquiry.
			switch(generalaccess)
			{
			case "write":
			case "owner":
				return true;

			default:
				return false;
			}
		}

		/// <summary>
		/// Create a service request (cube/topup-4959) document.
		/// </summary>
		XmlDocument VoucherRequestCreate(ISecurityContext security, string tagname)
		{
			XmlDocument dom;
			XmlElement root;

			dom = new XmlDocument();
			// The caller's tagname names the root, so the same builder serves VoucherPush,
			// VoucherInquiry, VoucherSetup and VoucherOptions requests.
			root = dom.CreateElement(tagname, "quasadex:service:topup-4959");
			dom.AppendChild(root);

			// The security context is dereferenced here, which is why every caller fetches it with
			// required set.
			root.SetAttribute("UserName", security.UserName);

			if(!string.IsNullOrWhiteSpace(this.VoucherCode)) root.SetAttribute("VoucherCode", this.VoucherCode);

			if(this.QuotaRequested != null)
			{
				root.SetAttribute("Quota", this.QuotaRequested.ToString());
			}

			if(!string.IsNullOrWhiteSpace(this.CapacityRequested)) root.SetAttribute("Capacity", this.CapacityRequested);

			return dom;
		}

		/// <summary>
		/// Check the response for errors.
		/// </summary>
		void VoucherResponseEnsureSuccess(XmlDocument dom)
		{
			var root = dom.DocumentElement;

			if(root!=null)
			{
				// A reply is accepted only when its root is VoucherStatus; a non-blank
				// ErrorMessage attribute is then turned into an exception built from the message
				// summary.
				if(root.Name != "VoucherStatus") throw new InvalidHostResponseException($"E5026-10: expected 'VoucherStatus'.");

				if(root.HasAttribute("ErrorMessage"))
				{
					var message = root.GetAttribute("ErrorMessage");
					if(message!=null && !string.IsNullOrWhiteSpace(message))
					{
						Exception exception = new ApplicationException("E5026-13: voucher transaction failed.");
						exception = exception.ParseSummaryErrorMessage(message);
						throw exception;
					}
				}
			}
			else
			{
				throw new ArgumentException($"E5026-14: response document is empty.");
			}
		}

		async Task<XmlDocument> ExecuteVoucherManifest(IInstructionContext ic, 	ISecurityContext security,
						XmlDocument dom, string contenttype)
		{
			var repository = this.Repository ?? ic.GetRepository(null, required:true);

			var sparam = new SubscriptionParameters();
			sparam.Action = "register";
			sparam.ContentType = "cube/topup-4959";
			// The request is sent as an indented UTF-8 byte array produced by EncodeXmlDocument.
			sparam.Content = EncodeXmlDocument(dom);

			Trace(this.Verbose, "R4951-09: voucher request document:", dom.OuterXml);

			repository.GetRepositoryService<ISubscriptionService>(out var service, security);
			var sresult = await service.RegisterManifest(sparam);
			// Null reply content yields a null document, which the trace tolerates through the
			// null-conditional.
			var result = DecodeXmlDocument(sresult.Content);

			Trace(this.Verbose, "R4951-59: voucher response document:", result?.OuterXml);

			return result;
		}

		/// <summary>
		/// Create a voucher push (topup) request.
		/// </summary>
		async Task ExecuteVoucherPush(IInstructionContext ic)
		{
			var security = ic.GetSecurity(this.ActorUserName, required:true);
			var repository = this.Repository ?? ic.GetRepository(null, required:true);
			var qdom = VoucherRequestCreate(security, "VoucherPush");

			var rdom = await ExecuteVoucherManifest(ic, security, qdom, "cube/topup-4959");

			// Throws on an error reply before the monitor is touched, so a failed push does not
			// expire anything.
			DecodeVoucherResponse(rdom);

			// The monitor is optional; when one is registered it is told to expire this repository
			// after a successful push.
			var monitor = ic.Collections.TryGetService<IRepositoryMonitor>();
			monitor?.Expire(repository);
		}

		/// <summary>
		/// Create and issue a new voucher inquiry.
		/// </summary>
		async Task ExecuteVoucherInquiry(IInstructionContext ic)
		{
			var security = ic.GetSecurity(this.ActorUserName, required:true);
			var qdom = VoucherRequestCreate(security, "VoucherInquiry");

			var rdom = await ExecuteVoucherManifest(ic, security, qdom, "cube/topup-4959");

			DecodeVoucherResponse(rdom);

			if(!ic.IsSilent)
			{
				// Each figure is right-aligned in a 20-character column, with the used amount
				// first and the limit second.
				ic.Print("D5026-14: storage utilization summary:\n"+
						string.Format("D5172-05: · capacity |{0,20}|{1,20}", CapacityConverter.FormatCapacity(this.CapacityUsed), CapacityConverter.FormatCapacity(this.CapacityLimit))+"\n"
						+
						string.Format("D5172-06: · quota    |{0,20}|{1,20}", CapacityConverter.FormatQuota(this.QuotaUsed), CapacityConverter.FormatQuota(this.QuotaLimit))
					);
			}

			return;
		}

		/// <summary>
		/// Decode a voucher status response document.
		/// </summary>
		void DecodeVoucherResponse(XmlDocument dom)
		{
			VoucherResponseEnsureSuccess(dom);

			var rv = dom.DocumentElement;

			// Every attribute is read with required set, so a reply missing any of them fails here
			// rather than leaving a stale figure.
			this.QuotaLimit = rv.ReadAttributeLong("QuotaLimit", required:true, 0);
			this.CapacityLimit = rv.ReadAttributeLong("CapacityLimit", required:true, 0);
			this.QuotaPurchased = rv.ReadAttributeLong("QuotaPurchased", required:true, 0);
			this.CapacityPurchased = rv.ReadAttributeLong("CapacityPurchased", required:true, 0);
			this.QuotaUsed = rv.ReadAttributeLong("QuotaUsed", required:true, 0);
			this.CapacityUsed = rv.ReadAttributeLong("CapacityUsed", required:true, 0);
			this.ErrorMessage = rv.ReadAttributeString("ErrorMessage", required:true);

			this.VoucherID = rv.ReadAttributeInt32("VoucherID", required:true, 0);

			return;
		}

		/// <summary>
		/// Create and issue a new voucher setup request.
		/// </summary>
		async Task ExecuteVoucherSetup(IInstructionContext ic)
		{
			var security = ic.GetSecurity(this.ActorUserName, required:true);
			var dom = VoucherRequestCreate(security, "VoucherSetup");

			// The reply is discarded: unlike push and inquiry it is not decoded or checked for a
			// VoucherStatus error.
			await ExecuteVoucherManifest(ic, security, dom, "cube/topup-4959");

			return;
		}

		/// <summary>
		/// Create and issue a new voucher options request.
		/// </summary>
		async Task ExecuteVoucherOptions(IInstructionContext ic)
		{
			var security = ic.GetSecurity(this.ActorUserName, required:true);
			var dom = VoucherRequestCreate(security, "VoucherOptions");

			// As with setup, the reply is neither decoded nor checked.
			await ExecuteVoucherManifest(ic, security, dom, "cube/topup-4959");

			return;
		}

		byte[] EncodeXmlDocument(XmlDocument dom)
		{
			using(var output = new MemoryStream())
			{
				// The writer is disposed before ToArray so its buffered output reaches the stream;
				// reading the array earlier could return a truncated document.
				using(var writer = XmlWriter.Create(output, new XmlWriterSettings
					{
						Indent = true
					}))
				{
					dom.WriteTo(writer);
				}

				return output.ToArray();
			}
		}

		XmlDocument DecodeXmlDocument(byte[] content)
		{
			XmlDocument dom = null;

			// Null content gives a null document; malformed content makes Load throw, and that
			// exception reaches the caller.
			if(content!=null)
			{
				using(var output = new MemoryStream(content))
				{
					dom = new XmlDocument();
					dom.Load(output);
				}
			}

			return dom;
		}
	}
}
