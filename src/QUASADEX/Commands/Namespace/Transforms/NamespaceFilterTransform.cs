/*
 * Describes a transform that takes a source namespace path and applies zero or more namespace
 * filters, each filter clause being appended through WithFilter.
 */
using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Database;
using QUASADEX.Commands.Namespace.Abstract;

namespace QUASADEX.Commands.Namespace.Transforms
{
	[SyntaxSpecification(@"
        NamespacePathSpecifier . Source = $ .
        {
            NamespaceFilter . WithFilter($) .
        }
    ")]
	public class NamespaceFilterTransform : NamespaceTransform
	{
		public object Source;
		public List<object> Filters;

		/*****************************************************************************************/
		public NamespaceFilterTransform WithFilter(NamespaceFilter filter)
		{
			// The list is created with the first filter, so a transform with no filter clauses
			// keeps Filters null.
			Filters = Filters ?? new List<object>();
			Filters.Add(filter);

			return this;
		}
	}
}
