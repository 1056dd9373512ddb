/*
 * Answers an identity inquiry command by reporting details about one principal. WithNode supplies
 * the command, and every other value (format, subject, kinds, instance and the result itself) is a
 * Lazy computed from it on first read, so WithNode must come before Execute. The format chooses
 * between a default summary of the principal with the requested information items and a single
 * information table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUASADEX;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Parameters;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Publication;
using QUASADEX.Exceptions;
using QUASADEX.Identity;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Serialization;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Information;
using Common;
using IdentityInformationFormat = QUASADEX.Commands.Identity.Parameters.IdentityInformationFormat;
namespace QUASADEX.Identity.Operations;
class IdentityInquiryOperation
: StandardOperation
{
/// <summary>
/// Each value is computed once, on first access; with these Lazy constructors a Validate method
/// that throws has its exception cached and rethrown on later reads.
/// </summary>
private readonly Lazy<IPrincipalHandle> _subject;
private readonly Lazy<object[]> _kinds;
private readonly Lazy<string> _instance;
private readonly Lazy<IdentityInformationFormat> _format;
private readonly Lazy<object> _result;
#region Public Constructors
public IdentityInquiryOperation(
IExecutionContext ec,
OperationJournalWriter journal = null)
: base(ec, journal)
{
_kinds = new Lazy<object[]>(() => ValidateKinds().ToArray());
_subject = new(ValidateSubject);
_instance = new(ValidateInstance);
_format = new(ValidateFormat);
_result = new(ValidateResult);
}
#endregion
#region Protected Properties
protected IdentityInformationFormat Format =>
_format.Value;
protected string Instance =>
_instance.Value;
protected object[] Kinds =>
_kinds.Value;
protected IdentityInquiryCommand Node
{
get;
private set;
}
protected object Result =>
_result.Value;
protected IPrincipalHandle Subject =>
_subject.Value;
public override bool UseDefaultIdentity => true;
#endregion
#region Public Members
public IdentityInquiryOperation WithNode(IdentityInquiryCommand node)
{
Node = node;
SetActor(Node.Actor);
return this;
}
#endregion
#region Protected Members
IdentityInformationFormat ValidateFormat()
{
// A missing format falls back to "default"; parsing ignores case, so "TABLE" selects Table, and
// any name outside the enum throws ArgumentException.
var identifier = ExpressionConverter.ConvertToString(EC, Node.Format ?? "default");
if (!Enum.TryParse<IdentityInformationFormat>(identifier, ignoreCase: true, out var format))
throw new ArgumentException("E3606-15: identity inquiry format " + identifier.Quote() + " was not accepted.");
return format;
}
IPrincipalHandle ValidateSubject()
{
object arg = Node.Argument;
// With no command argument the inquiry is about the actor, taken from ActorRequired.
return arg is null ?
ActorRequired :
SecurityConverter.ConvertToPrincipalHandle(EC, arg, false);
}
IEnumerable<object> ValidateKinds()
{
// A null kind list becomes an empty array, which leaves RequestedItems empty in the default
// format.
return Node.KindRequested is null ?
new object[0] :
Node.KindRequested.OfType<object>();
}
string ValidateInstance()
{
return ExpressionConverter.ConvertToString(EC, Node.Instance);
}
object ValidateResult()
{
// Only Table has its own query; Default and every other value produce the default summary.
return Format switch
{
IdentityInformationFormat.Default => QueryDefault(),
IdentityInformationFormat.Table => QueryTable(),
_ => QueryDefault()
};
}
#endregion
#region Public Members
/// <summary>
/// Because Result is lazy, repeated calls return the same object without querying the principal
/// again.
/// </summary>
public object Execute() => Result;
#endregion
#region Private Members
IdentityInformationResult QueryDefault()
{
var principal = Subject;
var result = new IdentityInformationResult()
{
AssignedName = principal.AssignedName,
QualifiedName = principal.QualifiedName,
Reference = principal.GetIdentityReference(PrincipalReferenceKind.OwnerReference),
UserCatalogURI = principal.UserStorage?.URI,
URI = principal.URI,
CommonName = principal.DisplayName
};
// CommonName starts as the display name and is replaced by the last title element of the persona
// common-name information, when one exists.
var cname = principal.
GetInformation(new PersonaCommonNameInformation()).OfType<TitleElement>().
LastOrDefault();
if (cname is not null)
result.CommonName = ContentConverter.ConvertToString(EC, cname);
// For each requested kind, the principal's matching items, filtered by Instance and Format, are
// flattened into one array.
result.RequestedItems = Kinds.SelectMany(e => principal.GetInformation(e, Instance, Format)).ToArray();
return result;
}
IdentityInformationCollection QueryTable()
{
// Null kind and instance ask for everything in table form; the first collection is returned, or
// null when none comes back.
var table = Subject.GetInformation(null, null, Format).
OfType<IdentityInformationCollection>().
FirstOrDefault();
return table;
}
#endregion
}
