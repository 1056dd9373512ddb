/*
 * Parses a domain permission: ALL stores '*' as Domain, otherwise the dotted string is stored, and
 * the identity after TO becomes Subject.
 */
namespace QUASADEX.Commands.Security;

using Common;
using StereoTypes;

[SyntaxSpecification(@"
        (
            ALL . Domain = '*' .
        |
            dotted-string . Domain = $ .
        )
        TO
        IdentitySpecifier . Subject = $ .
    ")]
public class DomainAccessPermission
{
    public object Subject;
        
    public string Domain;
        
    public Intent Intent;
}
