/*
 * Record source over mapping records. GetRecordType reports ContentTypeHandlerMapping, and
 * GetRecords returns the Mappings array as it is, even when it is null.
 */
using System;
using System.Collections.Generic;

namespace QUASADEX.Commands.Content
{
	public class ContentTypeHandlerMappingCollection : QUASADEX.Interfaces.IRecordSource
	{
		public QUASADEX.Commands.Content.ContentTypeHandlerMapping[] Mappings;

		public Type GetRecordType()
		{
			return typeof(QUASADEX.Commands.Content.ContentTypeHandlerMapping);
		}

		public System.Collections.Generic.IEnumerable<object> GetRecords()
		{
			return this.Mappings;
		}
	}
}
