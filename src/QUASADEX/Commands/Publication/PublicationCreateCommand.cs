using System.Collections.Generic;
using QUASADEX.Commands.Publication.Roles;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using Common;
using QUASADEX.Commands.Server.Results;
using QUASADEX.Commands.Publication.Elements;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the command to create a publication.
	/// </summary>
	[SyntaxSpecification(@"
        Element =
        ( 
            ANCHOR
            (
                Anchor . AddItem($) .
            |
                ICommandWithAnchorResult . AddItem($) .
            )
        |
            CERTIFICATE 
            (
                asset . AddPublisherIdentity(Translate($)) .
            |
                ICommandWithIdentityResult . AddPublisherIdentity($) .
            )
        |
            SERVICE 
            ServiceLocator . AddElement($) .
        |
            PublicationElement . AddElement($) .
        |
            PackageElement . AddElement($) .
        |
            KeyTrustElement . AddElement($) .
        |
            NameTrustElement . AddElement($) .
        |
            KeywordCollection . AddElement($) .
        |
            PackageReference . AddElement($) .
        );

        '{' 
            Element { ',' Element }
        '}'

        {
            FOR EXPORT . ForExport = 1 .
        |
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Storage = $ .
        |
            PERMISSION PermissionSpecifier . AccessControl = $ .
        }
    ")]
	public class PublicationCreateCommand : PublicationCommand, ICommandWithPublicationResult, ICommandWithContentResult
		{
		#region Private Methods

		/// <summary>
		/// Adds the specified item to the publication.
		/// </summary>
		private void AddItem(object item)
			{
			// Anchors are appended to Items in parse order, interleaved with the other elements.
			Items.Add(item);
			}

		/// <summary>
		/// Adds a PublicationIdentityElement of type PublisherRole to the package.
		/// </summary>
		/// <param name="source">An identity object.</param>
		private void AddPublisherIdentity(object source)
			{
			// A certificate clause is wrapped as an identity element rather than stored as a raw
			// identity.
			var elem = new PublicationIdentityElement()
				{
				Identity = source
				};

			// Each element gets exactly one PublisherRole here; the role marks the identity as
			// publisher.
			elem.Roles.Add( new PublisherRole() );

			// Added to Items so the element keeps its position relative to the other elements.
			Items.Add( elem );
			}

		/// <summary>
		/// Adds the specified element to the package or content definition.
		/// </summary>
		/// <param name="element">An element implementing the IPackageElement interface.</param>
		private void AddElement(object element)
			{
			// Same list as AddItem; element order is preserved as written in the braces.
			Items.Add(element);
			}

		#endregion Private Methods

		#region Public Fields

		/// <summary>
		/// Accesses the identity of the record editor.
		/// </summary>
		public object Actor;

		/// <summary>
		/// From ON; the last clause wins.
		/// </summary>
		public object Storage;

		/// <summary>
		/// Set by FOR EXPORT; false when the clause is absent.
		/// </summary>
		public bool ForExport;

		/// <summary>
		/// From PERMISSION.
		/// </summary>
		public object AccessControl;

		/// <summary>
		/// Accesses the list of publication items.
		/// </summary>
		public List<object> Items = new List<object>();

		#endregion Public Fields

		#region Public Methods

		/// <summary>
		/// Adds one or more elements and returns the command object.
		/// </summary>
		/// <param name="elements">An enumeration of element objects.</param>
		public PublicationCreateCommand WithElements( IEnumerable<object> elements)
			{
			// Elements are appended in enumeration order; a null enumeration throws.
			foreach( var elem in elements) AddElement( elem );

			// Returns this for chaining.
			return this;
			}

		#endregion Public Methods
		}
	}
