/*
 * Cache lookup request: a content key, a stream-producing delegate, a requestor and two flags.
 */
using System;
using System.IO;

namespace QUASADEX.Commands.Storage
	{

	public class StorageCacheLookupRequest
		{
		public object ContentKey;
		public Func<object, Stream> GetContent;
		public object Requestor;
		public bool ShouldPersist;
		public bool ForceValidate;
		}
	}
