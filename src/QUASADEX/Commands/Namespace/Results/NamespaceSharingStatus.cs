/*
 * Holds one share of a namespace with its catalog, anchor, creation time, implementation and
 * publication key; the URI and store URI cells are hidden in HTML tables.
 */
using System;

using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	public class NamespaceSharingStatus
	{
        [HtmlHiddenCell]
        public string URI;

		public string Name;
		public string CatalogURI;

        [HtmlHiddenCell]
        public string StoreURI;
		
		public BinaryIdentifier Anchor;
        public DateTime CreateTime;
		public object Implementation;

		public BinaryIdentifier PublicationKey;
	}
}
