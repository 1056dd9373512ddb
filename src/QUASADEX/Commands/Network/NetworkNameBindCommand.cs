/*
 * Name bind command whose grammar fills host names, addresses, a registrar locator, an acting
 * identity or a removal target. Unlike most commands here, the two lists are created lazily by
 * their Add methods, so QualifiedNames or NetworkAddresses stays null when its clause is absent.
 */
using QUASADEX.Commands.Network.Parameters;
using Common;
using System.Collections.Generic;

namespace QUASADEX.Commands.Network
{
    [SyntaxSpecification(@"
        HostName = ExpressionSyntax . AddQualifiedName($) . ;

        Address = ExpressionSyntax . AddNetworkAddress($) . ;

        {
            HOSTNAME HostName { ',' HostName }
        |
            ADDRESS Address { ',' Address }
        |
            REGISTER TargetLocator . Registrar = $ .
        |
            AS IdentitySpecifier . Actor = $ .
        |
            REMOVE ExpressionSyntax . Remove = $ .
        }
    ")]

    public class NetworkNameBindCommand : NetworkCommand, ICommandWithResult
    {
		private void AddQualifiedName(object name)
		{
			// The ?? creates the list only on the first call, and later calls append to it.
			QualifiedNames = QualifiedNames ?? new List<object>();

			QualifiedNames.Add(name);
		}

		private void AddNetworkAddress(object name)
		{
			NetworkAddresses = NetworkAddresses ?? new List<object>();

			NetworkAddresses.Add(name);
		}

        #region - - - Matched By Syntax - - -

        public List<object> QualifiedNames;

        public List<object> NetworkAddresses;

        public object Registrar; // Target Locator

        public object Actor; // IdentitySpecifier

        public object Remove;

		#endregion
	}
}
