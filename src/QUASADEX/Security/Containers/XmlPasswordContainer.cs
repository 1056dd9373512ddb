/*
 * Stores passwords in an XML document in the quasadex:P2885-01 namespace, laid out as endpoint,
 * service and credential elements that hold password elements. A password is either plain text or
 * encrypted under an owner identity. Load turns a reader or namespace handle into a document.
 * Searches and credential enumeration query it with XPath and group the matching password elements
 * into cached PasswordEntry objects, keyed by destination, service and user name. Each element
 * becomes an access handle that gives plain text directly or decrypts it on demand.
 * ProtectPasswords encrypts each plain password in place, records the owner's certificate in the
 * document and clears the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Commands.Security.Passwords;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Security;
using QUASADEX.Security.Abstract;
using QUASADEX.Security.Credentials;
using QUASADEX.Security.Documents;
using QUASADEX.StereoTypes;
using Common;
using Security;
using Security.Interfaces;
using Security.Interfaces.Passwords;

namespace QUASADEX.Security.Containers
{
	internal class XmlPasswordContainer : PasswordContainer, IXmlPasswordContainer
	{
		public XmlPasswordContainer(IExecutionTarget et) : base(et)
		{
			_containermap = new Dictionary<string,PasswordEntry>();
			_protectionmap = new Dictionary<IPrincipalHandle,ISecurityProtocolProtection>();

			// Sets up the lazy owner, which is resolved only when Owner is first read.
			ResetOwner();
		}

		#region implmentation

		/// <summary>
		/// Runs once for each lazy instance. An owner assigned through Owner wins; otherwise the
		/// target's default identity is used, and the choice is traced.
		/// </summary>
		IPrincipalHandle ValidateOwner()
		{
			var owner = _assignedowner ?? Target.GetDefaultIdentity();

			Trace($"using identity [{owner}].");

			return owner;
		}

		ISecurityProtocolProtection ValidateProtection()
		{
			return new ProtectionFactory(Owner).CreateProtocolProtection(Owner.GetPublicKey());
		}

		/// <summary>
		/// Resolves the actor, which may be an identity name or anything the converter accepts, and
		/// falls back to Owner. It then registers that identity in the document so the ciphertext
		/// can name it later. Protections are cached per principal in _protectionmap, so each
		/// identity's factory runs only once per container.
		/// </summary>
		private ISecurityProtocolProtection GetProtection(object actor, out string idref)
		{
			var owner = ResolveIdentity(actor);

			owner = owner ?? Owner;

			// Reached when the actor does not resolve and no owner, assigned or default, is
			// available.
			if(owner == null)
			{
				throw new PrincipalRequiredException("E3457-08: XML password container identity unavailable.");
			}

			idref = RegisterIdentity(owner);

			ISecurityProtocolProtection protect;

			if(!_protectionmap.TryGetValue(owner,out protect))
			{
				protect = new ProtectionFactory(owner).CreateProtocolProtection(owner.GetPublicKey());

				_protectionmap.Add(owner,protect);
			}

			return protect;
		}
		
		private void EncryptPassword(XmlElement e)
		{
			// Leading and trailing whitespace around the plain password is dropped before
			// encryption.
			var plaintext = e.InnerText.Trim();
			var protectow = (string)null;
			// The registered identity name comes back through protectow and is written to the
			// owner attribute. DecryptPassword later reads that attribute to find the same
			// protection.
			var protector = new PasswordProtector3453().WithProtection(GetProtection(Owner,out protectow));
			var encrypted = protector.EncryptPassword(plaintext);
			var cipherencoded = Convert.ToBase64String(encrypted); 

			e.InnerText = cipherencoded;
			// LoadPasswordElement and CreateProtector switch on this format marker. Once it is
			// set, ApplyPasswordProtection no longer treats the element as plain.
			e.SetAttribute("format","P3453-10");
			e.SetAttribute("owner",protectow);

			Report("password-encrypted");
		}
		
		private string DecryptPassword(XmlElement e)
		{
			var cipherencoded = e.InnerText.Trim();
			// Text that is not valid base64 throws FormatException here; P2885AccessHandle catches
			// it and marks its handle as failed.
			var cipher = Convert.FromBase64String(cipherencoded);

			var format = ReadAttribute(e,"format");
			var owner = ReadAttribute(e,"owner");

			var protector = CreateProtector(format,owner);

			var plaintext = protector.DecryptPassword(cipher);

			Report("password-decrypted");

			return plaintext;
		}

		private IPasswordProtector CreateProtector(string format, string owner)
		{
			// Only the P3453-10 format is recognised; any other value is rejected.
			switch(format)
			{
			case "P3453-10":
				var protectow = (string)null;
				// The owner name stored on the element is resolved back to a principal, preferring
				// the certificate kept in the document. Decryption therefore uses that identity,
				// and uses the current Owner only when the name does not resolve.
				var protect = GetProtection(owner,out protectow);

				return new PasswordProtector3453().WithProtection(protect);
			default:
				throw new ArgumentException($"E3458-01: XML password protection format {format.Quote()} was not supported.");
			}

		}

		private bool ApplyPasswordProtection(XmlElement password)
		{
			// A format attribute that is missing or only whitespace counts as plain, so unmarked
			// elements are encrypted.
			var format = ReadAttribute(password,"format","plain");

			var done = false;

			if(format == "plain")
			{
				EncryptPassword(password);

				done = true;
			}

			return done;
		}

		/// <summary>
		/// Only strings get special handling. A name with a matching identity element becomes
		/// certificate content built from that element's base64 text; a name without one becomes an
		/// identity reference. Every other argument goes to the converter unchanged. A null
		/// argument gives null, which lets GetProtection fall back to Owner.
		/// </summary>
		private IPrincipalHandle ResolveIdentity(object argument)
		{
			IPrincipalHandle identity = null;

			if(argument != null)
			{
				var xpath = (string)null;

				switch(argument)
				{
				case string n:
					xpath = $"./u:security/u:identity[@name={n.Quote()}]";
					
					var found = DOM.SelectSingleNode(xpath,NM) as XmlElement;

					// If the specified identity was subject to encrypted 
					// storage within the container then found is set.
	
					argument = found == null?
						(object)new Commands.Identity.IdentityReference(n) :
						new BinaryContentSpecifier()
						{
							ContentType = new ECICertificateContentType(),
							Data        = System.Convert.FromBase64String(found.InnerText),
						};
					
					break;
				}

				// A short-lived context from the target is used only for this conversion and is
				// disposed immediately afterwards.
				using(var tec = Target.CreateContext())
				{
					identity = SecurityConverter.ConvertToPrincipalHandle(tec, argument, false);
				}
			}

			return identity;
		}
		/// <summary>
		/// Adds an identity element, holding the base64 certificate, at the end of the root
		/// element. It does this only if no identity with the same qualified name exists, so
		/// repeated encryptions for one owner store it once. Returns the name that is used as the
		/// owner attribute.
		/// </summary>
		private string RegisterIdentity(IPrincipalHandle identity)
		{
			var name = identity.QualifiedName;
			var xpath = $"./u:security/u:identity[@name={name.Quote()}]";
			
			if(DOM.SelectSingleNode(xpath,NM) == null)
			{
				var id = DOM.CreateElement("identity",SecurityContainerNamespaceURI);
				id.SetAttribute("name",name);
				id.InnerText = Convert.ToBase64String(identity.GetEncodedCertificate());

				DOM.DocumentElement.InsertBefore(id,null);
			}

			return name;
		}

		#endregion

		#region IPasswordContainer implementation

		/// <summary>
		/// Cache of PasswordEntry objects keyed by DerviceKeyFromSearchArgument. Every access locks
		/// on the dictionary itself.
		/// </summary>
		private readonly Dictionary<string,PasswordEntry> _containermap;
		private readonly Dictionary<IPrincipalHandle,ISecurityProtocolProtection> _protectionmap;

		private IPrincipalHandle                     _assignedowner;
		/// <summary>
		/// Replaced whenever the assigned owner changes, so the next read resolves the owner again.
		/// </summary>
		private Lazy<IPrincipalHandle>               _owner;

		private void ResetOwner()
		{
			_owner = new Lazy<IPrincipalHandle>(ValidateOwner);
		}
		private void SetOwner(IPrincipalHandle value)
		{
			_assignedowner = value;
			ResetOwner();
		}

		#endregion

		#region IPasswordContainer implementation

		public IPrincipalHandle Owner
		{
			get
			{
				return _owner.Value;
			}
			// Assigning null clears the assignment, so the next read falls back to the target's
			// default identity.
			set
			{
				SetOwner(value);
			}
		}

		#endregion

		#region PasswordContainerBase

		/// <summary>
		/// Yields one result for each credential element under each endpoint, with its status taken
		/// from the cached entry for that credential. As an iterator, it does no work until it is
		/// enumerated.
		/// </summary>
		public IEnumerable<CredentialResult> EnumerateCredentials()
		{
			var xpath = "u:security/u:endpoint";

			foreach(XmlElement e in DOM.SelectNodes(xpath,NM).OfType<XmlElement>())
			{
				foreach(var r in TranslateElementToCredentialResult(e))
				{
					yield return r;
				}
			}
		}

		/// <summary>
		/// The query is partial, so a null field matches any endpoint, service or credential. Each
		/// matching password element is mapped back to its full key and answered from the cache,
		/// with one result for each handle.
		/// </summary>
		protected override IEnumerable<PasswordSearchResult> OnSearch(PasswordSearchArgument argument)
		{
			var xpath = BuildPasswordQuery(argument);

			foreach(XmlElement e in DOM.SelectNodes(xpath,NM).OfType<XmlElement>())
			{
				foreach(var r in TranslatePasswordElement(e))
				{
					yield return r;
				}
			}
		}

		/// <summary>
		/// Builds the password query.
		/// </summary>
		/// <returns>The password query.</returns>
		/// <param name="argument">Argument.</param>
		/// <param name="requireall">Indicates whether everything is required.</param>
		private string BuildPasswordQuery(PasswordSearchArgument argument, bool requireall = false)
		{
			// Produces u:security/u:endpoint/u:service/u:credential/u:password, adding a [@name =
			// quoted value] predicate to each step whose field is set. For example, with
			// Destination and UserName set and no service, only the endpoint and credential steps
			// get predicates. With requireall set, a null field throws instead of being skipped.
			var xpath = "u:security";

			// Enfore the presence of all arguments if uniqueness is
			// required.

			xpath += $"/u:endpoint";
			
			if(argument.Destination != null)
			{
				xpath += $"[@name = {argument.Destination.Quote()}]";
			}
			else if(requireall)
			{
				throw new ArgumentException($"E3458-06: XML password container query requires destination.");
			}
			
			xpath += $"/u:service";

			if(argument.ServiceIdentifier != null)
			{
				xpath += $"[@name={argument.ServiceIdentifier.Quote()}]";
			}
			else if(requireall)
			{
				throw new ArgumentException($"E3458-06: XML password container query requires service-identifier.");
			}

			xpath += $"/u:credential";

			if(argument.UserName != null)
			{
				xpath += $"[@name={argument.UserName.Quote()}]";
			}
			else if(requireall)
			{
				throw new ArgumentException($"E3458-06: XML password container query requires username.");
			}

			xpath += $"/u:password";

			return xpath;
		}

		/// <summary>
		/// Returns the cached entry for the argument's key and fills it on first request.
		/// LoadPasswords is lazy, so its exact query, including the check that all three fields are
		/// set, runs inside AddResults while the lock is still held.
		/// </summary>
		private PasswordEntry QueryPasswordEntry(PasswordSearchArgument argument)
		{
			PasswordEntry entry;

			var key = DerviceKeyFromSearchArgument(argument);

			lock(_containermap)
			{
				if(!_containermap.TryGetValue(key,out entry))
				{
					entry = new PasswordEntry(this);

					_containermap.Add(key,entry);

					entry.AddResults(LoadPasswords(argument));
				}
			}

			return entry;
		}

		private IEnumerable<PasswordSearchResult> LoadPasswords(PasswordSearchArgument argument)
		{
			var xpath = BuildPasswordQuery(argument,true);

			foreach(XmlElement e in DOM.SelectNodes(xpath,NM).OfType<XmlElement>())
			{
				yield return LoadPasswordElement(e);
			}
		}
		/// <summary>
		/// Errors while choosing a handle are logged rather than thrown. An unknown format is
		/// reported and, like a failure, leaves Result unset; AddResults then skips that result
		/// with a warning.
		/// </summary>
		private PasswordSearchResult LoadPasswordElement(XmlElement password)
		{
			var result = new PasswordSearchResult()
			{
				State = ObjectState.loaded,
			};

			try
			{
				var format = ReadAttribute(password,"format","plain");

				switch(format)
				{
				case "plain":
					result.Result = new XmlPasswordContainer.PlainPasswordAccessHandle(password);
					break;
				case "P3453-10":
					// Encrypted elements get a handle that waits to decrypt until plain text is
					// asked for.
					result.Result = new XmlPasswordContainer.P2885AccessHandle(this,password);
					break;
				default:
					Report("password-format-unsupported",new NotSupportedException($"E3275-13: XML password container format {format.Quote()} was not supported."));
					break;
				}
			}
			catch(Exception error)
			{
				Log.Warning($"W3275-14: password element was not used:\n{error.ToSummaryString()}");
			}

			return result;
		}
		#endregion

		
		public const string SecurityContainerNamespaceURI  = "quasadex:P2885-01";

		private XmlNamespaceManager   _nm;
		private XmlDocument           _dom;

		/// <summary>
		/// An attribute that is missing, empty or only whitespace counts as absent and returns the
		/// default, which is null unless one is given.
		/// </summary>
		private string ReadAttribute(XmlElement e, string name, string defaultvalue = null)
		{
			var value = e.GetAttribute(name);

			return string.IsNullOrWhiteSpace(value)? defaultvalue : value;
		}

		private void SetDOM(XmlDocument dom)
		{
			_dom = dom;
			// Every XPath in this class uses the u prefix bound here. DOM and NM stay null until
			// Load sets a document, so Load must run before any query.
			_nm  = new XmlNamespaceManager(_dom.NameTable);
			_nm.AddNamespace("u",SecurityContainerNamespaceURI);
		}
		
		protected XmlDocument DOM
		{
			get
			{
				return _dom;
			}
		}
		protected XmlNamespaceManager NM
		{
			get
			{
				return _nm;
			}
		}
		/// <summary>
		/// Combines a fixed prefix with the destination, service and user name using
		/// ToSeparatorList with ':', so each credential triple gets its own cache slot.
		/// </summary>
		private string DerviceKeyFromSearchArgument(PasswordSearchArgument argument)
		{
			return new string[] { "quasadex:u3452-07", argument.Destination, argument.ServiceIdentifier, argument.UserName }.ToSeparatorList(":");
		}

		/// <summary>
		/// Loads password container from arguments.
		/// </summary>
		/// <param name="argument">Argument.</param>
		/// <param name="uri">URI.</param>
		public void Load(object argument, string uri = null)
		{
			// URI is set first so that LoadReader can pass it to the new document. The loop then
			// feeds converted forms back in until it holds an XmlDocument. A reader is loaded
			// directly and a namespace handle is read through LoadFile. Anything else, including
			// null, throws.
			URI = uri;

			while(true)
			{
				if(argument is XmlDocument dom)
				{
					SetDOM(dom);
					break;
				}

				switch(argument)
				{
				case XmlReader reader:
					argument = LoadReader(reader);
					break;

				case INamespaceHandle n:
					argument = LoadFile(n);
					break;
				default:
					throw new ArgumentException($"E3452-13: XML password container argument [{argument}] was not supported.");
				}
			}

			Report("file-loaded");
		}

		public void SaveToLocalFile(string filename)
		{
			DOM.Save(filename);

			Report("file-saved");
		}
		/// <summary>
		/// Encrypts each password under a credential whose format is plain and reports whether any
		/// changed. The cache is cleared only in that case, because its handles were built for the
		/// plain format. The document changes only in memory; SaveToLocalFile must be called to
		/// keep it.
		/// </summary>
		public bool ProtectPasswords()
		{
			var xpath = ".//u:credential/u:password";

			var modified = false;

			foreach(XmlElement p in DOM.SelectNodes(xpath,NM).OfType<XmlElement>())
			{
				if(ApplyPasswordProtection(p))
				{
					modified = true;
				}

			}

			if(modified)
			{
				lock(_containermap)
				{
					_containermap.Clear();
				}
			}

			return modified;
		}

		private SecurityXmlDocument LoadReader(XmlReader reader)
		{
			var dom = new SecurityXmlDocument(URI);

			dom.Load(reader);

			return dom;
		}

		private SecurityXmlDocument LoadFile(INamespaceHandle source)
		{
			SecurityXmlDocument dom = null;

			using(new DisposalContext(true))
			using(var ist = source.OpenStream())
			using(var xdr = XmlReader.Create(ist))
			{
				dom = LoadReader(xdr);
			}

			// The source's URI is used only when Load was not given one.
			URI = URI ?? source.URI;

			return dom;
		}

		/// <summary>
		/// Walks the service and then credential children of one endpoint, querying the cache for
		/// each credential so its status reflects the loaded password handles.
		/// </summary>
		private IEnumerable<CredentialResult> TranslateElementToCredentialResult(XmlElement endpoint)
		{
			foreach(XmlElement service in endpoint.SelectNodes("u:service",NM))
			{
				foreach(XmlElement credential in service.SelectNodes("u:credential",NM))
				{
					var result = new CredentialResult()
					{
						Location          = endpoint.GetAttribute("name"),
						ServiceIdentifier = service.GetAttribute("name"),
						UserName          = credential.GetAttribute("name"),
					};

					var entry = QueryPasswordEntry(ConvertToSearchArgument(result));

					result.Status         = entry.GetState();
					result.Implementation = entry.GetType();

					yield return result;
				}
			}
		}

		/// <summary>
		/// Maps the element back to its full key by walking up its parents. All password elements
		/// under one credential therefore share a cache entry, and each of them yields that entry's
		/// full set of handles.
		/// </summary>
		private IEnumerable<PasswordSearchResult> TranslatePasswordElement(XmlElement password)
		{
			var query = ConvertToSearchArgument(password);

			var entry = QueryPasswordEntry(query);

			foreach(var h in entry.Handles)
			{
				var result = new PasswordSearchResult();

				result.State              = h.GetObjectState();
				result.Location           = query.Destination;
				result.ServiceIdentifier  = query.ServiceIdentifier;
				result.UserName           = query.UserName;

				result.Result             = h;
				
				yield return result;
			}
		}
		
		private PasswordSearchArgument ConvertToSearchArgument(CredentialResult argument)
		{
			var search = new PasswordSearchArgument();

			search.Destination        = argument.Location;
			search.ServiceIdentifier  = argument.ServiceIdentifier;
			search.UserName           = argument.UserName;
	
			return search;
		}

		/// <summary>
		/// A field stays null when its parent is missing or the parent's name attribute is blank.
		/// </summary>
		private PasswordSearchArgument ConvertToSearchArgument(XmlElement password)
		{
			var search = new PasswordSearchArgument();

			if(password.ParentNode is XmlElement credential)
			{
				search.UserName = ReadAttribute(credential,"name");

				if(credential.ParentNode is XmlElement service)
				{
					search.ServiceIdentifier = ReadAttribute(service,"name");

					if(service.ParentNode is XmlElement endpoint)
					{
						search.Destination = ReadAttribute(endpoint,"name");
					}
				}
			}
			
			return search;
		}

		/// <summary>
		/// Base handle over one password element. By default it gives no plain text and throws on
		/// comparison. SetFailed records the error that the state checks read.
		/// </summary>
		private abstract class AccessHandle : IPasswordHandle
		{
			public abstract ObjectState GetObjectState();

			public AccessHandle(XmlElement e)
			{
				_element = e;
			}

			public virtual bool ComparePassword(IPasswordKeyHandle password)
			{
				throw new NotSupportedException();
			}
			public virtual bool GetPlainText(out string password)
			{
				password = null;
				return false;
			}

			public Exception Error
			{
				get;
				private set;
			}
			public bool IsAvailable
			{
				get;
				protected set;
			}

			protected XmlElement E
			{
				get
				{
					return _element;
				}
			}

			protected void SetFailed(Exception error)
			{
				Log.Warning($"W3458-02: XML password access handle [{this}] failed:\n{error.ToSummaryString()}");

				Error = error;
			}

			private readonly XmlElement _element;
		}
		/// <summary>
		/// Available from construction. Each call returns the element's current text, trimmed.
		/// </summary>
		private class PlainPasswordAccessHandle : AccessHandle
		{
			public PlainPasswordAccessHandle(XmlElement e) : base(e)
			{
				IsAvailable = true;
			}
			public override bool GetPlainText(out string password)
			{
				password = E.InnerText.Trim();

				return true;
			}
			public override ObjectState GetObjectState()
			{
				return ObjectState.available;
			}
		}
		/// <summary>
		/// Decrypts through the parent on every GetPlainText call. Before the first call its state
		/// is loading; afterwards it is available, or unavailable once an error has been recorded.
		/// </summary>
		private class P2885AccessHandle : AccessHandle
		{
			private XmlPasswordContainer Parent
			{
				get;
			}

			public P2885AccessHandle(XmlPasswordContainer parent, XmlElement e) : base(e)
			{
				Parent = parent;
			}

			public override bool GetPlainText(out string password)
			{
				var done = false;

				// Set before the attempt, so a failed attempt also moves the handle out of the
				// loading state.
				WasLoaded = true;

				try
				{
					password  = Parent.DecryptPassword(E);
					done      = password != null;
					IsAvailable = done;
				}
				catch(Exception error)
				{
					password = null;
					SetFailed(error);

					Parent.Report("password-access-error",error);
				}

				return done;
			}

			public override ObjectState GetObjectState()
			{
				return WasLoaded?
					Error == null? ObjectState.available: ObjectState.unavailable :
					ObjectState.loading;
			}

			private bool WasLoaded;
		}

		private class PasswordEntry
		{
			public PasswordEntry(IPasswordContainer container)
			{
				Container      = container;
				_accesshandles = new List<AccessHandle>();
			}

			/// <summary>
			/// States are checked in order. No handles gives absent, all handles failed gives
			/// unavailable, any available handle gives available, and anything else gives loading.
			/// For example, one failed handle plus one encrypted handle not yet read gives loading.
			/// </summary>
			public ObjectState GetState()
			{
				ObjectState state;

				if(_accesshandles.Count == 0)
				{
					state = ObjectState.absent;
				}
				else if(_accesshandles.All((h) => h.Error != null))
				{
					state = ObjectState.unavailable;
				}
				else if(_accesshandles.Any((h) => h.IsAvailable))
				{
					state = ObjectState.available;
				}
				else
				{
					state = ObjectState.loading;
				}

				return state;
			}
			/// <summary>
			/// Keeps only AccessHandle results. Others, including results left without a handle by
			/// LoadPasswordElement, are logged and dropped.
			/// </summary>
			public void AddResults(IEnumerable<PasswordSearchResult> results)
			{
				foreach(var r in results)
				{
					if(r.Result is AccessHandle h)
					{
						_accesshandles.Add(h);
					}
					else
					{
						Log.Warning($"W3453-19: password search result [{r.Result}] was not used.");
					}
				}		
			}

			public IPasswordContainer Container
			{
				get;
			}

			public IEnumerable<AccessHandle> Handles
			{
				get
				{
					return _accesshandles;
				}
			}

			private List<AccessHandle> _accesshandles;
		}
	}
}
