/*
 * Service catalog keyed by name: it writes resolver elements and reads endpoint descriptors back
 * by name.
 */
using System;
using System.Collections.Generic;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Services.Resolver;

namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// Defines a generic service catalog 
	/// </summary>
	public interface IServiceCatalog
    {
		IEnumerable<String> Names {
			get;
		}
		CatalogResult Write(ServiceResolverElement element);
		/// <summary>
		/// The nullable return lets a lookup give null, not only an empty sequence.
		/// </summary>
		IEnumerable<ServiceEndpointDescriptor>? Read(string sname);
	}
}
