/*
 * Record source over file store items. Items starts empty, and GetRecords returns that same list,
 * so items added later appear in the records.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Content.Results
{
	public class FileStoreContentDescriptor : RecordSource<QUASADEX.Commands.Content.Results.FileStoreItemDescriptor>
	{
		public System.Collections.Generic.List<QUASADEX.Commands.Content.Results.FileStoreItemDescriptor> Items = new System.Collections.Generic.List<QUASADEX.Commands.Content.Results.FileStoreItemDescriptor>();

        public override System.Collections.Generic.IEnumerable<object> GetRecords() => this.Items;
	}
}
