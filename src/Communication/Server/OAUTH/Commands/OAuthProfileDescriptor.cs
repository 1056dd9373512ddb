using Common;
using System;

namespace Communication.Server.OAUTH.Commands
{
	/// <summary>
	/// Provides a local representation of a registered OAuth
	/// client profile. 
	/// </summary>
    [SyntaxSpecification(@"
        general-string . Name = $ .
        AT
        general-string . ServerURL = $ .
        SECRET
        general-string . Secret = $ .
    ")]
    public class OAuthProfileDescriptor
    {
        /// <summary>
        /// Name, ServerURL and Secret are bound from the three clauses of the syntax specification
        /// above, in that order.
        /// </summary>
        public String Name;
        public String ClientID;
        public String ServerURL;
        public String Secret;
    }
}
