/*
 * Parses a grant. ON stores either a translated target or the NETWORK keyword as Argument, and
 * STATUS sets Effect. Each domain permission, key trust, name trust or access control element is
 * appended to Items in parse order.
 */
namespace QUASADEX.Commands.Security;

using System.Collections.Generic;
using Common;

[SyntaxSpecification(@"
        {
            ON 
            (
                identifier-with-suffix . Argument = Translate($) .
            |
                NETWORK . Argument = MakeString($) .
            )
        |
            STATUS . Effect = MakeString($) .
        |
            DomainAccessPermission . AddItem($) .
        |
            KeyTrustElement . AddItem($) .
        |
            NameTrustElement . AddItem($) .
        |
            AccessControlSpecifier . AddItem($) .
        }
    ")]
    public class GrantCommand : SecurityCommand, ICommandWithResult
    {
        public object Argument, Effect;
        public List<object> Items = new List<object>();

        private void AddItem(object p)
        {
            this.Items.Add(p);
        }
    }
