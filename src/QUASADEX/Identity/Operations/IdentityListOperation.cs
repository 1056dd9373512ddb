/*
 * Lists identity-related entries according to the command's What selector. The entries are keys
 * from the identity manager set by WithManager, or device certificates from the execution target.
 */
using System;
using System.Linq;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Manager;
using QUASADEX.Operations;
using Common;
namespace QUASADEX.Identity.Operations;
class IdentityListOperation
: IdentityOperation
{
#region Public Constructors
public IdentityListOperation(
IExecutionContext ec,
OperationJournalWriter journal = null)
: base(ec, journal)
{
}
#endregion
#region Protected Properties

protected IdentityListCommand Node
{
get;
private set;
}
#endregion
#region Public Members
public IdentityListOperation WithManager(IdentityManager argument)
{
SetManager(argument);
return this;
}
public IdentityListOperation WithNode(IdentityListCommand node)
{
Node = node;
return this;
}
public object Execute()
{
// No selector yields identity results for all manager keys. "key" and "domain", matched ignoring
// case, yield key results for those same keys. "device" enumerates the device certificates of
// EC.Target, and any other value throws ArgumentException.
return Node.What switch
{
null =>
IdentityConverter.ConvertToIdentityResultCollection(EC, Manager.Keys),
var s when s.Equals("key", StringComparison.InvariantCultureIgnoreCase) =>
IdentityConverter.ConvertToKeyResultCollection(EC, Manager.Keys),
var s when s.Equals("domain", StringComparison.InvariantCultureIgnoreCase) =>
IdentityConverter.ConvertToKeyResultCollection(EC, Manager.Keys),
var s when s.Equals("device", StringComparison.InvariantCultureIgnoreCase) =>
new IdentityReferenceCollection()
{
References = new DeviceCertificateEnumerator(EC.Target).Execute().ToList()
},
var s =>
throw new ArgumentException("E3131-07: selector option value " + s.Quote() + " is not supported.")
};
}
#endregion
}
#nullable restore
