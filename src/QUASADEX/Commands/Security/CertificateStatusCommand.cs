/*
 * Parses a certificate status query. The subject is optional and may be a translated identifier, a
 * number or a DOMAIN string. Any number of WITH clauses follow, and their comma-separated strings
 * are appended to Actions in order, so two actions give two entries.
 */
namespace QUASADEX.Commands.Security;

using System.Collections.Generic;
using Commands.Identity.Locators;
using Common;

[SyntaxSpecification(@"
        Action = general-string . AddAction(MakeString($)) . ;

        [
            identifier-with-suffix . Subject = Translate($) .
        |
            number . Subject = MakeLong($) .
        |
            DOMAIN general-string . Subject = MakeString($) .
        ]
        {
            WITH Action { ',' Action }
        }
        ")]
public class CertificateStatusCommand : CertificateCommand, ICommandWithResult
{
    public object Subject;
    public List<object> Actions = new List<object>();
    private void AddAction(object action) => this.Actions.Add(action);
}
