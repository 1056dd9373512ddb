using Common;
using QT = Common.QuoteFormat;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Converter;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Import.Implementation
{
	//=============================================================================
	internal abstract class CatalogImportAgent0Z0 : CatalogImportAgent090AccessControl
	{
		//=====================================================================
		protected CatalogImportAgent0Z0()
		{
		}
	}
}
