/*
 * Holds the data used to check a credential (realm, user name, method and raw validation bytes) as
 * a serializable publication element with no parse syntax.
 */
using System.Security.Cryptography;
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Serialization;
using Common;
using QUASADEX.Language.Syntax;
using QUASADEX.Commands.Content.Specifiers;

namespace QUASADEX.Commands.Publication.Elements
	{
	[SerializationSyntax(SyntaxIdentifier.CredentialValidatorElement)]
	public class CredentialValidatorElement : PublicationElement
		{
		#region Public Fields

		[SerializationSyntax(1)]
		public string Realm;

		[SerializationSyntax(2)]
		public string UserName;

		/// <summary>
		/// Method is typed as object, so any serializable value can be stored.
		/// </summary>
		[SerializationSyntax(3)]
		public object Method;

		[SerializationSyntax(4)]
		public byte[] ValidationData;

		#endregion Public Fields
		}
	}
