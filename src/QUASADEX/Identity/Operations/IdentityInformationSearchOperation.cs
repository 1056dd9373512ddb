/*
 * Searches a catalog for publications carrying a given kind of information about a subject
 * identity, and keeps only those whose signers pass a trust check. Callers configure the operation
 * through the With methods and then call Execute. Execute fills in a default accepted content type
 * and, when no qualifier was given, derives one from the subject and the requested kind. It then
 * runs the base search loop. ItemQualify is the per-item filter; each item it accepts is appended
 * to _items, and Execute returns that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUASADEX;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Exceptions;
using QUASADEX.Identity;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;
using Common.Logging;
using QUASADEX.Logging;
using QUASADEX.StereoTypes.Information;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
namespace QUASADEX.Identity.Operations;
class IdentityInformationSearchOperation
: CatalogSearchOperation
{
/// <summary>
/// Filled only by ItemQualify; Execute returns this list itself, not a copy.
/// </summary>
private readonly List<CatalogResultItem> _items;
private IPrincipalHandle _subject;
private Type _requestedkind;
#region Public Constructors
public IdentityInformationSearchOperation(
IExecutionContext ec,
OperationJournalWriter journal = null)
: base(ec, journal)
{
_items = new();
}
#endregion
#region Protected Properties
protected string InformationSuffix =>
ValidateSuffix();
protected Type RequestedKind =>
_requestedkind;
/// <summary>
/// Throws when WithSubject was not called, so a subject is needed whenever a default qualifier must
/// be built or any item reaches the signer check.
/// </summary>
protected IPrincipalHandle Subject =>
_subject ?? throw new ArgumentNullException();
protected string Instance
{
get;
private set;
}
#endregion
#region Public Members
public IdentityInformationSearchOperation WithCatalog(object argument)
{
SetSource(argument);
return this;
}
public IdentityInformationSearchOperation WithSubject(IPrincipalHandle subject)
{
_subject = subject;
return this;
}
public IdentityInformationSearchOperation WithRequestedKind(Type requested)
{
_requestedkind = requested;
return this;
}
public IdentityInformationSearchOperation WithQualifier(IQualifier qualifier)
{
SetQualifier(qualifier);
return this;
}
public IdentityInformationSearchOperation WithInstance(string instance)
{
Instance = instance;
return this;
}
public IEnumerable<CatalogResultItem> Execute()
{
// Captured once so the same choice reaches EndJournal in the finally block, whether the search
// succeeds or fails.
bool use_verbose = ShowVerbose;
var verbose = Log.
CreateDebug().
WithHeader("M2378-06: identity information search ...");
CreateJournal();
try
{
Journal.Write("Actor", Actor);
if (Catalog is not null)
Journal.Write("Catalog", Catalog.URI);
if (!AcceptContentTypes.Any())
SetAcceptContentType(new EncodedPublicationContentType());
// A qualifier set through WithQualifier takes precedence; otherwise the announcement keyword
// combines the subject with the URI suffix that IdentityConverter returns for RequestedKind.
if (!HasQualifier)
SetQualifier(QualifierFactory.CreateAnnouncementKeyword(Subject, InformationSuffix));
Journal.Write("IdentityInformationSearch", Qualifier);
SearchLoop();
verbose = verbose.
WithHeader("M2378-08: identity information [" + RequestedKind.Name + "] found " + _items.Count + " catalog items:").
WithData(SourceURI);
}
catch (Exception x)
{
verbose = verbose.
WithSeverity(Common.LogSeverity.Error).
WithHeader("E2378-07: identity information search error [" + x.GetType().Name + "]:").
WithExceptionData(x);
// Exceptions that are already IGeneralException propagate unchanged; anything else is wrapped in
// IdentityInformationInquiryException with the original as inner exception.
if (x is IGeneralException)
throw;
throw new IdentityInformationInquiryException("E2581-11: identity information inquiry failed.", x);
}
finally
{
EndJournal(verbose, use_verbose);
}
return _items;
}
#endregion
#region Private Members
private string ValidateSuffix()
{
return IdentityConverter.GetInformationURISuffix(RequestedKind);
}
protected override bool ItemQualify(CatalogResultItem item)
{
// Each examined item gets its own journal bracket, and every rejection records an empty element
// naming its reason before returning false.
using var bracket = Journal.CreateBracket("CatalogResultItem");
Journal.Write("UpdateTime", item.UpdateTime);
if (!item.IsPublication)
{
Journal.WriteEmptyElement("NotAPublication");
return false;
}
// If the descriptor holds several publication keys, the last one is journaled; a descriptor with
// none is rejected.
var pubkey = item.Descriptor.Items.OfType<PublicationKeyElement>().LastOrDefault();
if (pubkey is null)
{
Journal.WriteEmptyElement("MissingPublicationKey");
return false;
}
Journal.Write("PublicationKey", pubkey.Identifier);
Journal.Write("StereoTypes", item.Descriptor.Items.OfType<StereoTypeElement>().Select(e => e.Status));
if (!GetSigners(item, out var signers))
{
Journal.WriteEmptyElement("MissingSigners");
return false;
}
Journal.Write("Signers", signers);
// The validator checks the signers against the subject and the requested kind; on failure its
// Error is both logged as a warning and written to the journal.
var checker = new IdentityInformationTrustValidator(EC, Subject, Journal);
if (!checker.ValidatePublicationSigner(item, _requestedkind, signers))
{
Log.Warning("E2378-01: {0}", "identity [" + Subject + "] information signer check error:\n" + checker.Error.ToSummaryString());
Journal.Write("SignersNotAccepted", checker.Error);
return false;
}
Journal.WriteEmptyElement("Accepted");
_items.Add(item);
return true;
}
#endregion
}
#nullable restore
