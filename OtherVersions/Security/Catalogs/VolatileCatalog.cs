/*
 * A catalog that holds nothing: Read yields no records, and Update, Delete and Commit ignore their
 * input.
 */
using System.Collections.Generic;
using Security.Interfaces;
using Security.Interfaces.Catalogs;

namespace Security.Catalogs
{
	public class VolatileCatalog : Abstract.Catalog
	{
		public override IEnumerable<CatalogKeyRecord> Read()
		{
			yield break;
		}

		public override void Update(CatalogKeyRecord record)
		{
			
		}

		public override void Delete(byte[] keyid)
		{
			
		}

		public override void Commit()
		{
			
		}
	}
}
