/*
 * Resolves a single principal handle from a loose argument: directly when the argument converts to
 * a principal, otherwise by querying the identity manager with a digest qualifier.
 */
using System.Linq;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identity;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
namespace QUASADEX.Identity.Operations;
class IdentityLookupOperation
: StandardOperation
{
#region Protected Properties
protected IIdentityManager Manager
{
get;
private set;
}
protected IdentityLookupCommand Node
{
get;
private set;
}
#endregion
#region Public Constructors
public IdentityLookupOperation(
IExecutionContext ec,
OperationJournalWriter journal = null)
: base(ec, journal)
{
// Created here so WithArgument can store into the command before anything else is set.
Node = new IdentityLookupCommand();
}
#endregion
#region Public Members
public IdentityLookupOperation WithManager(IIdentityManager manager)
{
Manager = manager;
return this;
}
public IdentityLookupOperation WithArgument(object argument)
{
Node.Argument = argument;
return this;
}
public IPrincipalHandle Execute()
{
IPrincipalHandle result;
try
{
var converted = IdentityConverter.ConvertToQualifierOrPrincipal(EC, Node.Argument);
// Anything not already a principal is treated as a qualifier; Manager must then have been set, and
// the result is the first query hit, or null when nothing matches.
if (converted is not IPrincipalHandle principal)
{
var qualifier = QualifierConverter.ConvertToDigestCollection(EC, converted);
result = Manager.Query(qualifier, 1).FirstOrDefault();
}
else
{
result = principal;
}
}
finally
{
}
return result;
}
#endregion
}
#nullable restore
