/*
 * Runs one OpenID validate command against a pairing handle. Callers set the command with WithNode
 * and the pairing manager with WithPairingManager before calling Execute, because the lazily built
 * values read both. On first use these values parse the query string, derive the service
 * identifier and obtain the handle, either a new or reset pairing from the manager or an existing
 * one resolved from its pairing ID. Execute optionally resets the handle, copies known parameters
 * onto it, runs the action chosen by the action code, optionally sends an inquiry with the client
 * identifier, and returns the handle's status with any fetched preferences attached. Every run is
 * journaled, and failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using QUASADEX;
using QUASADEX.Extensions;
using QUASADEX.Operations;

using Common;

using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Diagnostics;
using Communication.Server.DIGID.Exceptions;

using static Common.ClassTrace;

using Uri = System.Uri;

namespace Communication.Server.DIGID.Operations
{
	internal class OpenIdentityValidateOperation : StandardOperation {
		private readonly Lazy<Action[]>                       _actions;
		private readonly List<Object>                         _additionalindications;
		/// <summary>
		/// Stays null until GetPreferences adds an entry, so the result's AcceptorPreferences is
		/// null for every other action.
		/// </summary>
		private          List<AcceptorPreference>             _preferences;
		private readonly Lazy<NameValueCollection>            _parameters;
		private readonly Lazy<IOpenIdentityPairingHandle>     _ph;
		private readonly Lazy<IPreferenceRepository>          _prepo;
		private readonly Lazy<Uri>                            _referrer;
		private readonly Lazy<String>                         _cid;
		private readonly Lazy<String>                         _sid;

		protected OpenIdentityValidateAction           ActionCode => Node.Action;
		protected Action[]                                 Actions => _actions.Value;
		protected OpenIdentityPairingManager              Manager { get; private set; }
		protected OpenIdentityValidateCommand                Node { get; private set; }
		protected String                                      CID => _cid.Value;
		protected IOpenIdentityPairingHandle                  PH => _ph.Value;
		protected NameValueCollection                    Parameters => _parameters.Value;
		protected IPreferenceRepository              PreferenceRepository => _prepo.Value;
		protected Uri                                       Referrer => _referrer.Value;
		protected String                                         SID => _sid.Value;

		protected Boolean                                        IsReset => ActionCode == OpenIdentityValidateAction.reset;
		/// <summary>
		/// A service identifier is needed only to obtain a handle from the manager, which happens
		/// for a new pairing (PairingID 0) or a reset.
		/// </summary>
		private   Boolean                                   SidRequired => Node.PairingID == 0 || IsReset;

		/// <summary>
		/// Only wires up the lazy values. Nothing is evaluated until Execute touches it, which lets
		/// Node and Manager be assigned after construction.
		/// </summary>
		public OpenIdentityValidateOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal) {
			_additionalindications  = new List<Object>();
			_actions                = new Lazy<Action[]>(ValidateActions);
			_parameters             = new Lazy<NameValueCollection>(ValidateParameters);
			_prepo                  = new Lazy<IPreferenceRepository>(ValidatePreferenceRepository);
			_ph                     = new Lazy<IOpenIdentityPairingHandle>(ValidatePairingHandle);
			_sid                    = new Lazy<String>(ValidateServiceIdentifier);
			_cid                    = new Lazy<String>(ValidateClientIdentifier);
			_referrer               = new Lazy<Uri>(ValidateReferrer);
		}

		protected Boolean ShowSummary => ClassTrace.IsTraceEnabled(typeof(OpenIdentityHostTraceFlag));
		protected Boolean ShowIO      => ClassTrace.IsTraceEnabled(typeof(OpenIdentityIOTraceFlag));

		protected override Boolean ShowVerbose {
			get { return (base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(OpenIdentityOperationTraceFlag))); }
		}

		private void Trace(Boolean condition, String message, params Object[] data) {
			if (condition) Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
		}

		/// <summary>
		/// Writes at Error severity, but only when the IO trace flag is enabled.
		/// </summary>
		private void TraceIO(String message, params Object[] data) {
			if (ShowIO) Log.Create(LogSeverity.Error).WithHeader(message).WithData(data).Submit();
		}

		public OpenIdentityValidateOperation WithPairingManager(OpenIdentityPairingManager manager) {
			Manager = manager;
			return this;
		}

		public OpenIdentityValidateOperation WithNode(OpenIdentityValidateCommand node) {
			Node = node;
			return this;
		}

		public OpenIdentityStatusResult Execute() {
			// Decides whether EndJournal emits the log. It starts as the verbose setting and is
			// forced to true on failure.
			var   flag = ShowVerbose;
			var    log = (ILogMessageTemplate)null;
			      CreateJournal();
			     log = Log.CreateDebug().WithHeader("M2112-02: OPENID-validate ...").WithFormattedData(Node);
			try {
				try {
					    Journal.Write("Request", Node);
					// The first touch of PH obtains the handle, which can throw when a required
					// referrer is missing. Resetting here, before parameters are applied, means
					// redirect URI, state and similar values land on the reset pairing.
					if (IsReset) {
						PH.AcceptorReset();
					}
					ApplyPairingParameters();
					// Actions holds at most one delegate, and none for the action none. An
					// unsupported action code throws on this first access, inside the try, so it
					// is logged and journaled like any other failure.
					foreach (var action in Actions) {
						action();
					}
					if (CID != null) {
						PH.AcceptorInquiry(CID);
					}
				var result = PH.GetStatus() as OpenIdentityStatusResult;
					result.UserIndications.AddRange(_additionalindications);
					result.AcceptorPreferences = _preferences;
					    Journal.Write("Result", result);
					    // Replaces the header with the handle name padded to 30 characters, the
					    // action padded to 20 characters and the resulting status code.
					    log = log.WithHeader("[" + ("" + PH).PadRight(30) + "] M2112-02: OPENID-validate ----- " + ActionCode.ToString().PadRight(20) + " ----> " + result.Code).WithFormattedData(result);
					if (ActionCode == OpenIdentityValidateAction.sessioncommitment) {
						TraceIO("M4667-06: OAUTH <---- auth -----", Node.ToDebugString(), result.ToDebugString());
					}
					return result;
				} catch (Exception ex) {
					flag  = true;
					// The pruned exception is the one logged, journaled and rethrown.
					ex      = ex.PruneToSignificant();
					    log = log.WithSeverity(LogSeverity.Error).WithHeader("E2111-22: OPENID-validation failed [{0}]:", ex.GetType().Name).WithExceptionData(ex);
					Journal.WriteError(ex);
					throw ex.PreserveStackTrace();
				}
			} finally {
				// Runs on success and failure alike, so the journal is always closed.
				EndJournal(log, flag);
			}
		}

		private Action[] ValidateActions() {
		var    collection = new List<Action>();
			switch (ActionCode) {
				case OpenIdentityValidateAction.none:                  break;
				// The reset action only traces the incoming parameters. The actual reset happens
				// in Execute through IsReset.
				case OpenIdentityValidateAction.reset:                 collection.Add(Reset);         break;
				case OpenIdentityValidateAction.start:                 collection.Add(Start);         break;
				// This operation always requests the challenge in "verify" mode.
				case OpenIdentityValidateAction.getchallenge:          collection.Add(()=>GetChallenge(false));   break;
				case OpenIdentityValidateAction.verifypassword:        collection.Add(VerifyPassword);    break;
				case OpenIdentityValidateAction.activateoptions:       collection.Add(ActivateOptions);   break;
				case OpenIdentityValidateAction.activaterequest:       collection.Add(ActivateRequest);   break;
				case OpenIdentityValidateAction.activateconfirm:       collection.Add(ActivateConfirm);   break;
				case OpenIdentityValidateAction.sessioncommitment:     collection.Add(SessionCommitment); break;
				case OpenIdentityValidateAction.tokenauthentication:   collection.Add(TokenAuthentication); break;
				case OpenIdentityValidateAction.verifytoken:           collection.Add(VerifyToken);       break;
				case OpenIdentityValidateAction.getpreferences:        collection.Add(GetPreferences);    break;
				case OpenIdentityValidateAction.setpreferences:        collection.Add(SetPreferences);    break;
				default: throw new ArgumentException("E2111-19: OPENID validation action " + ActionCode.ToString() + " was not supported.");
			}
			return collection.ToArray();
		}

		private String ValidateClientIdentifier() {
			return Node.ClientIdentification;
		}

		private Uri ValidateReferrer() {
			// Yields null when the referrer is missing, relative or malformed.
			Uri.TryCreate(Node.Referrer, UriKind.Absolute, out var result);
			return result;
		}

		/// <summary>
		/// Parameter names are lower-cased before being stored, so later lookups and the switch in
		/// ApplyPairingParameters can use lower-case names. Two names that differ only in case,
		/// such as "State" and "state", collide and throw OpenIdentityException.
		/// </summary>
		private NameValueCollection ValidateParameters() {
			var             flag1 = new Dictionary<String,String>();
			if (!String.IsNullOrEmpty(Node.QueryString)) {
				var args = Node.QueryString.DecodeQueryString();
				foreach (String key in args.Keys) {
					var   flag2 = key.ToLowerInvariant();
					if (!flag1.ContainsKey(flag2 )) {
						    flag1.Add(flag2, args[key]);
					} else {
						throw new OpenIdentityException("E2110-07: duplicate parameter " + key.Quote() + " specified.");
					}
				}
			}
			var   result = new NameValueCollection();
			foreach (var  keyValuePair in flag1) {
				                    result.Add(keyValuePair.Key, keyValuePair.Value);
			}
			return result;
		}

		private String ValidateServiceIdentifier() {
			var        result = null as String;
			if (SidRequired) { 
				if (Node.ServerIdentification != null) {
					    result = Node.ServerIdentification;
				} else {
					   var sid = Parameters["client_id"];
					if (sid != null && !String.IsNullOrEmpty(sid)) {
						    result = sid;
					} else if (null != Referrer) {
						    result = Referrer.Host;
					} else { 
						throw new ArgumentException("E2107-70: unable to derive service-identifier from arguments:\n- either specify a 'client_id' in the query-string.\n- or supply a referrer pointing to the requestor domain.");
					}
				}
			} else {
				result = null;
			}
			if (result != null) {
				IdentityConverter.ConvertToSelector(result);
			}
			return result;
		}

		private IOpenIdentityPairingHandle ValidatePairingHandle() {
			// For a new or reset pairing, the referrer is checked before SID is evaluated, and the
			// manager receives SID, the reset flag, the referrer and the parameters. Otherwise
			// PairingID is resolved as an object reference in the execution context. A result that
			// is null or not a pairing handle is rejected.
			return Node.PairingID == 0 || IsReset ? Referrer == null ? throw new ArgumentException("E2263-09: OPENID pairing referrer required.") : Manager.AcquirePairingHandle(SID, IsReset, Referrer, Parameters) : ((ObjectReferenceConverter.FromObjectReference(this.EC, Node.PairingID) as IOpenIdentityPairingHandle) ?? throw new ArgumentException("E2110-06: OPENID pairing identifier was not accepted."));
		}

		private IPreferenceRepository ValidatePreferenceRepository() {
			// Returns the first global asset of the preference-repository stereotype that
			// implements IPreferenceRepository, or null. Both preference paths check for null
			// before use.
			return Target.QueryGlobalAssets(new DigidPreferenceRepositoryStereoType()).OfType<IPreferenceRepository>().FirstOrDefault<IPreferenceRepository>();
		}

		private void ApplyPairingParameters() { 
			// Enumerating the collection yields its lower-cased keys. client_id is skipped because
			// it was already used to derive the service identifier.
			foreach (var parameter in Parameters) {
				var key   = parameter.ToString();
				var value = Parameters[key];
				switch (key) {
					case "redirect_uri":
						     PH.RedirectURI = value;
						break;
					case "client_id":
						break;
					case "state":
						     PH.UserState = value;
						break;
					case "device_cid": 
						     PH.DeviceCID = value;
						break;
					case "service":
						     PH.ServiceName = value;
						break;
					case "response_type":
					case "response_mode":
					case "scope":
					case "nonce":
						// Recognised OAuth parameters that the pairing does not use are only
						// logged. Unknown names get a warning, and neither case throws.
						Log.Forward("W2239-20: OPENID pairing parameter " + key.Quote() + " value (" + value + ") was not used.");
						break;
					default:
						Log.Warning ("W2160-22: OPENID service parameter " + key.Quote() + " was ignored.");
						break;
				}
			}
		}
		  
		private void Reset() {
			TraceIO("M4667-06: OAUTH ----- auth ---->", Parameters.ToDebugString(), Node.ToDebugString());
		}

		private void Start() {
			PH.AcceptorSelect(Node.Locator);
		}

		private void GetChallenge(Boolean activation) {
			PH.PasswordChallenge(Node.SecurityParameter, activation ? "activate" : "verify");
		}

		private void VerifyPassword() {
			PH.PasswordVerify(Node.SecurityParameter);
		}

		private void VerifyToken() {
			PH.VerifyToken(); 
		}

		private void ActivateOptions() {
			PH.ActivateOptions();
		}

		private void ActivateRequest() {
			// SecurityParameter must be a string here. A null or non-string value throws
			// ArgumentException.
			var name = Node.SecurityParameter as String ?? throw new ArgumentException("E2625-20: expected string.");
			PH.ActivateRequest(name);
		}

		private void ActivateConfirm() {
			var name = Node.SecurityParameter as String ?? throw new ArgumentException("E2625-21: expected string.");
			PH.ActivateConfirm(name);
		}

		private void SessionCommitment() {
			PH.SessionCommitment();
			// Preferences sent with the command are stored only after the commitment call returns
			// without throwing.
			SetPreferences();
		}

		private void TokenAuthentication() {
			var          data = Node.AuthenticationData ?? throw new ArgumentException("E2163-08: authentication-data required.");
			PH.AcceptorToken (data);
		}

		private void GetPreferences() {
			// Only runs when both the acceptor and inviter identifiers are strings. Otherwise
			// nothing is fetched and no error is raised.
			if (PH.Acceptor?.Identifier is String aid && PH.Inviter?.Identifier is String iid) {
				if (null != PreferenceRepository) {
					AddPreference(PreferenceRepository.GetAcceptorInviterPreference(PH.Acceptor?.Identifier, PH.Inviter?.Identifier));
				} else {
					Log.Restraint("R2984-21: preference repository unavailable.", PH.Acceptor?.Identifier, PH.Inviter?.Identifier);
				}
			}
		}

		private void SetPreferences() {
			// Every preference must be an AcceptorInviterPreference. Any other kind throws
			// NotSupportedException and stops the remaining preferences from being stored.
			if (Node.SetPreferences != null) {
				foreach (var preference in Node.SetPreferences) {
					if (preference is AcceptorInviterPreference) { 
						SetAcceptorInviterPreference(preference);
					} else {
						throw new NotSupportedException("E2984-22: OPENID preference [" + preference + "] was not supported.");
					}
				}
			}
		}

		private void SetAcceptorInviterPreference(AcceptorPreference x) { 
			// Skipped silently unless both identifiers are strings. A missing repository is
			// logged, not thrown.
			if (PH.Acceptor?.Identifier is String aid && PH.Inviter?.Identifier is String iid) {
				if (null != PreferenceRepository) {
					if (x is AcceptorInviterPreference argument) {
						PreferenceRepository.SetPreference(aid, iid, argument); 
					} else {
						throw new NotSupportedException("E2984-28: set acceptor preference [" + x + "] was not supported.");
					}
				} else {
					Log.Restraint("R2984-23: preference repository missing.");
				}
			}
		}

		private void AddPreference(AcceptorPreference argument) {
			// Creates the list on first use so Execute can attach it to the result.
			_preferences = _preferences ?? new List<AcceptorPreference>();
			   _preferences.Add(argument);
		}


	}
}
