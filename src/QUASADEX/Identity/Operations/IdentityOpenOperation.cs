/*
 * Opens an identity and returns its principal handle. The locator argument, an optional key store
 * or key-store collection, host and caller identities, and explicit intents are all gathered
 * through the With methods. Execute first reduces the locator argument to a factory delegate, then
 * opens a store from the collection under the requested name if needed, and calls the factory. It
 * then attaches any explicit intents as trust and can make the result the target's default
 * identity. Failures are journaled and rethrown, wrapped in IdentityOpenException unless already
 * general.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Security;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Common;
using Common.Logging;
using Security;
using QUASADEX.Converter.Rules;
using QUASADEX.Commands;
using QUASADEX.Language.Syntax;
namespace QUASADEX.Identity.Operations;
class IdentityOpenOperation
: StandardOperation
{
/// <summary>
/// Explicit trust statements from WithExplicitIntents, applied together after the principal is
/// created.
/// </summary>
private readonly List<TrustStatement> _trustlist;
private object _locatorargument;
private string _requestedname;
private IPrincipalHandle _host;
private IPrincipalHandle _caller;
private IKeyStoreHandle _store;
private IKeyStoreContainerHandle _collection;
/// <summary>
/// Set by ValidateLocator; the closures read fields such as _store only when invoked, so they see
/// the store that Execute opens afterwards.
/// </summary>
private Func<IPrincipalHandle> _factory;
private bool _forcecreate;
private bool _setdefault;
private string _keylabel;
#region Public Constructors
public IdentityOpenOperation(
IExecutionContext ec,
OperationJournalWriter journal = null)
: base(ec, journal)
{
_trustlist = new();
}
#endregion
#region Protected Properties
protected bool IsUsingCollection =>
_collection is not null;
#endregion
#region Public Members
public IdentityOpenOperation WithLocator(object argument)
{
_locatorargument = argument;
return this;
}
public IdentityOpenOperation WithHostIdentity(object argument)
{
// A null argument leaves any earlier handle unchanged; the caller, key store and collection
// setters behave the same way.
if (argument != null)
{
_host = SecurityConverter.ConvertToPrincipalHandle(EC, argument, false);
}
return this;
}
public IdentityOpenOperation WithCallerIdentity(object argument)
{
if (argument is not null)
_caller = SecurityConverter.ConvertToPrincipalHandle(EC, argument, false);
return this;
}
/* key-store */
public IdentityOpenOperation WithKeyStore(object argument)
{
if (argument != null)
{
_store = SecurityConverter.ConvertToKeyStoreHandle(EC, argument);
}
return this;
}
public IdentityOpenOperation WithKeyLabel(string argument)
{
_keylabel = argument;
return this;
}
/* key-store-container */
public IdentityOpenOperation WithCollection(object argument)
{
if (argument != null)
{
_collection = SecurityConverter.ConvertToKeyStoreContainerHandle(EC, argument);
}
return this;
}
public IdentityOpenOperation WithExplicitIntents(IEnumerable<object> intents)
{
if (intents is not null)
{
// Every item must be an Intent; a wrong item throws, but intents added earlier in the loop stay in
// the list.
foreach (var intent in intents)
{
if (intent is Intent i)
{
_trustlist.Add(new ExplicitTrustStatement(i));
}
else
{
throw new ArgumentException("Error E2020-09: unable to apply trust [" + intent + "], expected [" + typeof(Intent).Name + "].");
}
}
}
return this;
}
public IdentityOpenOperation WithForceCreate(bool force)
{
_forcecreate = force;
return this;
}
public IdentityOpenOperation WithSetDefault(bool @set)
{
_setdefault = @set;
return this;
}
public IPrincipalHandle Execute()
{
IPrincipalHandle result = null;
var use_verbose = ShowVerbose;
CreateJournal();
var verbose = Log.
CreateDebug().
WithHeader("M2686-02: identity open ...");
try
{
/* Validations */
ValidateCollection();
using (Journal.CreateBracket("ValidateLocator"))
{
// Must run before the store is opened, because it sets _requestedname, which names the store
// inside the collection.
ValidateLocator(_locatorargument);
}
if (_store is not null)
{
Journal.Write("KeyStore", _store);
// A key store and a collection exclude each other; this check runs after locator validation, so a
// locator error is reported first.
if (_collection is not null)
throw new ArgumentException("E2392-01: collection can not be specified when key-store is given.");
}
else if (_collection is not null)
{
Journal.Write("Collection", _collection);
Journal.Write("RequestedName", _requestedname);
// _requestedname is null here unless the argument resolved through an identity locator.
_store = _collection.OpenStore(_requestedname);
}
result = _factory();
result = ApplyIntents(result);
if (_setdefault)
Target.GetIdentityManager().SetDefaultIdentity(result);
verbose = verbose.
WithHeader("M2686-02: identity open " + result.Name.Quote() + " succeeded.");
}
catch (Exception x)
{
// Failures are logged even when verbose output is off, provided warnings are shown.
use_verbose = use_verbose || ShowWarnings;
verbose = verbose.
WithHeader("E2128-17: identity open operation failed:\n" + x.ToSummaryString()).
WithSeverity(Common.LogSeverity.Error).
WithExceptionData(x);
if (x is IGeneralException)
throw;
throw new IdentityOpenException("E2128-17: identity open operation failed.", x);
}
finally
{
EndJournal(verbose, use_verbose);
}
return result;
}
#endregion
#region Private Members
void ValidateCollection()
{
}
void ValidateLocator(object argument)
{
// Each pass either settles on a factory and breaks, or replaces the argument with a more specific
// value and loops. For example, a variable identifier is extracted to its value. If that value is
// an object with a principal, its Identity is taken next, and a principal handle then becomes the
// factory's result. Anything unrecognised is turned into a locator by SelectLocator and handled on
// the next pass.
while (true)
{
Journal.Write("Argument", argument);
// Checked first so that, while a collection is in use, a hosted locator is rewritten into a
// collection locator before any later branch handles it.
if (argument is HostedIdentityLocator l1 && IsUsingCollection)
{
/* We have a hosted locator while in a collection, unravel the requirement for
* the mounted device. The hosted requirement is fulfilled by the collection provider. */
var l2 = new CollectionIdentityLocator()
{
Collection = _collection,
Name = l1.Name
};
argument = l2;
continue;
}
if (argument is IdentityLocator locator)
{
_requestedname = ExpressionConverter.ConvertToString(EC, locator.Name);
_factory = () => CreateFromLocator(locator);
break;
}
if (argument is ContentSpecifier)
{
_factory = () => CreateFromSpecifier(argument);
break;
}
if (argument is IAssetIdentifier)
{
// The asset is reduced to one of the listed types for later passes; a value that no branch matches
// falls through to SelectLocator.
argument = new AssetIdentifierMultiExtractionRule(new[] { typeof(IPrincipalHandle), typeof(IObjectWithPrincipal), typeof(ICertificateRequestHandle), typeof(QuotedLiteralSyntax) }).
Apply(EC, argument);
continue;
}
if (argument is IVariableIdentifier)
{
argument = new VariableExtractionConversionRule().
Apply(EC, argument);
continue;
}
if (argument is IObjectWithPrincipal opwp)
{
argument = opwp.Identity;
continue;
}
if (argument is ICertificateRequestHandle crh)
{
// A certificate request is usable only once its new principal exists; otherwise the open fails.
argument = crh.NewPrincipal ?? throw new InvalidOperationException("E2176-07: certificate request principal unavailable.");
continue;
}
if (argument is IPrincipalHandle p)
{
_factory = () => p;
break;
}
argument = SelectLocator(argument);
}
}
IPrincipalHandle CreateFromLocator(IdentityLocator locator)
{
Journal.Write("CreateFrom", locator);
IPrincipalHandle result;
// Collection locators go through the target's key-store acquisition command; other locators are
// converted against the current _store, passing the force-create flag.
if (locator is CollectionIdentityLocator cil)
result = AcquireFromCollection(cil);
else
result = IdentityConverter.ConvertIdentityLocatorToPrincipalHandle(EC, locator, _store, forceCreate: _forcecreate);
return result;
}
IPrincipalHandle AcquireFromCollection(CollectionIdentityLocator locator)
{
IPrincipalHandle result;
try
{
var command = new KeyStoreCertificateAcquireCommand()
{
Locator = locator,
HostIdentity = _host,
CallerIdentity = _caller
};
Target.ExecuteExtract<IPrincipalHandle>(command, out result);
}
catch (Exception x)
{
// Any acquisition failure is rewrapped with the collection named in the message.
throw new IdentityOpenException("E2164-23: identity collection [" + locator.Collection + "] principal acquisition failed.", x);
}
return result;
}
IPrincipalHandle CreateFromSpecifier(object argument)
{
return SecurityConverter.ConvertToPrincipalHandle(EC, argument, false, _store);
}
IdentityLocator SelectLocator(object argument)
{
if (argument is null)
throw new ArgumentException("E2263-27: identity argument required.");
// A bare identifier string without a collection is refused with a hint to use the LOCAL keyword.
if (argument is string s && NameValidation.ValidateIdentifier(s) && _collection is null)
/* Open only succeeds withe the keyword => LOCAL */
throw new ArgumentException("E2172-08: use LOCAL keyword to open a local identity.");
var locators = IdentityConverter.ConvertToIdentityLocatorCollection(EC, argument);
if (!locators.Any())
throw new IdentityResolutionException("E2020-07: unable to select identity locator from [" + argument + "].");
// When several candidate locators exist only the first is used; none at all throws
// IdentityResolutionException.
return locators.First();
}
IPrincipalHandle ApplyIntents(IPrincipalHandle result)
{
// With no explicit intents the principal is returned untouched; otherwise all of them are combined
// into one TrustCollectionStatement.
if (_trustlist.Any())
{
var statement = new TrustCollectionStatement(_trustlist);
Journal.Write("ExplicitIntents", statement);
result.SetTrust(statement);
}
return result;
}
#endregion
}
#nullable restore
