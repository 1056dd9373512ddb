/*
 * Collects one or more comma-separated dependency elements into a list created up front, each
 * appended by the private Add in source order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QUASADEX.Commands.Catalog;
using QUASADEX;

namespace QUASADEX.Commands.Deployment
{
	using System.Collections.Generic;
	using Common;

	[SyntaxSpecification(
	@"
        Element =
        (
            PackageDependencyElement . Add($) .
        );

        Element { ',' Element }
    ")]
	public class DeploymentDefinition
	{
		public List<Object> Elements = new List<Object>();
		void Add(object e)
		{
			Elements.Add(e);
		}
	}
}
