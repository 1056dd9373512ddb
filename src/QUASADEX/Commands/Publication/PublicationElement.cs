/*
 * Abstract root that ties each subclass to IPublicationElement. It holds no state, so an element's
 * data lives entirely in its subclass fields.
 */
using System.Security.Cryptography;
using QUASADEX.Attributes;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Language.Syntax;
using QUASADEX.Serialization;
using Common;

namespace QUASADEX.Commands.Publication
	{
    public abstract class PublicationElement : QUASADEX.Interfaces.IPublicationElement
		{
		#region Protected Constructors

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		protected PublicationElement()
			{
			}

		#endregion Protected Constructors
		}
	}
