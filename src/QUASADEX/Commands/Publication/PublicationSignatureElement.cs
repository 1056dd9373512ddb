using Common;
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// All three parts are optional. OF takes zero or more numbers, each appended to Indexes; for
	/// example, OF (0 2) yields [0, 2].
	/// </summary>
	[SyntaxSpecification(@"
        [
            IdentitySpecifier . Signer = $ .
        ]
        [
            OF '(' { number . AddIndex($) . } ')'
        ]
        [
            base-string . VerifyData = $ .
        ]
    ")]
	[SerializationSyntax(SyntaxIdentifier.PublicationSignatureElement)]
	[HtmlConverter( "PublicationRecordToHtmlConverter" )]
	public class PublicationSignatureElement : PublicationElement, IPackageElement
		{
		#region Public Constructors

		/// <summary>
		/// Leaves every field null, including Indexes.
		/// </summary>
		public PublicationSignatureElement()
			{
			}

		/// <summary>
		/// Sets only the signer.
		/// </summary>
		public PublicationSignatureElement(object signer)
			{
			Signer = signer;
			}

		#endregion Public Constructors

		#region Public Fields

		/// <summary>
		/// Tags 1 to 4 fix the serialized order.
		/// </summary>
		[SerializationSyntax(1)]
		public SignatureContentType ContentType;

		/// <summary>
		/// Stays null until the first index is added, which is different from an empty list.
		/// </summary>
		[SerializationSyntax(2)]
		public List<int> Indexes;

		/// <summary>
		/// Gets the signing identity record.
		/// </summary>
		[SerializationSyntax(3)]
		public object Signer;

		/// <summary>
		/// Holds the parsed base-string.
		/// </summary>
		[SerializationSyntax(4)]
		public object VerifyData;

		#endregion Public Fields

		#region Public Methods

		/// <summary>
		/// Returns the string representation of the publisher information.
		/// </summary>
		/// <returns>Returns string representation of the publisher information.</returns>
		public override string ToString() => GetType().Name + "(" + Signer?.ToString() + ")";

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Adds the index to the list of signed item indexes.
		/// </summary>
		/// <param name="index">Source sequence number.</param>
		private void AddIndex(int index)
			{
			// Creates the list on first use, so an element without OF keeps a null Indexes.
			if( Indexes == null )
				{
				Indexes = new List<int>();
				}

			// Duplicates and ordering are kept as given.
			Indexes.Add(index);
			}

		#endregion Private Methods
		}
	}
