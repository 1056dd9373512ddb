/*
 * Namespace locator holding one NamespacePathSpecifier; the parameterless constructor leaves Path
 * null, while the other stores the given specifier as is.
 */
using Common;
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Namespace;

namespace QUASADEX.Commands.Storage
	{

	[ SerializationSyntax (SyntaxIdentifier.NamespaceContainerLocator) ]

	public class NamespaceContainerLocator : INamespaceLocator
		{
		[ SerializationSyntax (1) ]
		public NamespacePathSpecifier Path;

		public NamespaceContainerLocator ()
			{
			}

		public NamespaceContainerLocator (NamespacePathSpecifier spec)
			{
			Path = spec;
			}
		}
	}
