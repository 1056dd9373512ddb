/*
 * Provides the common base for catalog import file handlers: every instance takes a unique ID from
 * a shared counter, keeps the import context, and offers trace and warning logging helpers. A
 * derived handler, such as the HTML one, enumerates base.Import before it parses, so that
 * RelativePath is recorded. The base iterator itself yields no publications.
 */
using Common;
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using QUASADEX.Commands.Content;
using QUASADEX.Converter;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;

namespace QUASADEX.Catalog.Import.Handlers
{
	//=====================================================================
	internal abstract class CatalogImportHandlerBase : ICatalogImportFileHandler
	{
		/// <summary>
		/// Shared by all handler instances and incremented atomically, so handlers built at the
		/// same time on different threads still get distinct IDs.
		/// </summary>
		private static int _seed;
		
		//=====================================================================
		public ICatalogImportContext Context { get; }
		public IContentConverter ContentConverter => CommonConverters.ContentConverter;
		public int ID { get; }
		protected string RelativePath { get; private set; }

		//=====================================================================
		public CatalogImportHandlerBase(ICatalogImportContext context)
		{
			// Interlocked.Increment returns the new value, so the first handler gets ID 1, the
			// next 2, and so on.
			Context = context; ID = Interlocked.Increment(ref _seed);
		}

		public override string ToString() => GetType().Name + "(" + ID + ")";
		
		//=====================================================================
		protected virtual Boolean ShowContent => false;
		protected virtual Boolean Verbose => false;
	
		//=====================================================================
		[Conditional("DEBUG")]
		protected void Trace(string message, params Object[] data)
		{
			// The Conditional attribute drops calls to Trace, and the building of their arguments,
			// outside DEBUG builds. In DEBUG builds nothing is logged unless a subclass overrides
			// Verbose to return true.
			if (true == Verbose)
			{
				Log.CreateDebug().WithSeverity(LogSeverity.Trace).WithHeader(message).WithData(data).WithStackTrace().Submit();
			}
		}
		
		protected void Warning(string message, params Object[] data)
		{
			Log.CreateWarning().WithHeader(message).WithData(data).WithStackTrace().Submit();
		}

		//=====================================================================
		public virtual IEnumerable<ICatalogImportPublication> Import(Stream content, ContentType contenttype, string relativepath)
		{
			// This runs only when the iterator is enumerated, not when Import is called. A caller
			// that never enumerates the result leaves RelativePath unset.
			this.RelativePath = relativepath;
			yield break;
		}
	}
}
