/*
 * Keeps manifest cache bindings in a local file store. WriteManifestBinding serializes a binding
 * to the base store's Writer. While the base store reads, ProcessContent sends each binding record
 * to ReadManifestBinding, which adds the result to Bindings. Reads and writes share one
 * serialization type set. That set is loaded from ManifestCacheSerializationTypeSet the first time
 * TypeSet is used, and it lists ManifestCacheBinding as its only type.
 */
using QUASADEX.Commands.Catalog.Cache;
using QUASADEX.Serialization;
using QUASADEX.Attributes;
using Common;
using DORLERIA.Storage;

using System;
using System.Collections.Generic;

namespace QUASADEX.Catalog.Cache
{
	internal class ManifestCacheFileStore
		: LocalFileStore
	{
		/**
		 * Binding types allowed during serialization/deserialization.
		 */
		private readonly Lazy<SerializationTypeCollection>
			_typeset
		;

		/**
		 * Container of bindings during deserialization.
		 */
		private readonly List<ManifestCacheBinding>
			_bindings
		;

		/**
		 * The collection of all deserialized bindings by this store.
		 */
		public IEnumerable<ManifestCacheBinding> Bindings
		{
			get { return _bindings; }
		}

		//

		protected override int RecordCountHighwaterLimit
		{
			get { return 256; }
		}

		/**
		 * Binding type references allowed by this store.
		 */
		protected SerializationTypeCollection TypeSet
		{
			get { return _typeset.Value; }
		}

		//

		public ManifestCacheFileStore(string location)
			: base(
					location
				)
		{
			_typeset = new Lazy<SerializationTypeCollection> (
				CreateSerializationTypeCollection
				);

			_bindings = new List<ManifestCacheBinding>();
		}

		//

		protected override bool DisableShowIO
		{
			get { return true; }
		}

		private SerializationTypeCollection CreateSerializationTypeCollection()
		{
			return SerializationTypeCollection.LoadTypeSet(
					typeof(ManifestCacheSerializationTypeSet)
				);
		}

		public void WriteManifestBinding(ManifestCacheBinding binding)
		{
			new CRSerializer(TypeSet)
				.Serialize(
						binding,
						Writer
					);
		}

		protected override bool ProcessContent()
		{
			switch (Reader.Current.Kind)
			{
				// Only binding records are handled here, and every other record kind falls through
				// to the base store's handling.
				case SyntaxIdentifier.ManifestCacheBindingContent:
					ReadManifestBinding();
					return true;
			}

			return base.ProcessContent();
		}

		/// <summary>
		/// A record that fails to deserialize, or that is not a ManifestCacheBinding, becomes a
		/// W3190-04 warning and is skipped, so the base store carries on with later records. The
		/// E3190-05 exception is thrown only so that it reaches this catch.
		/// </summary>
		private void ReadManifestBinding()
		{
			try
			{
				var binding = new CRSerializer(TypeSet)
					.Deserialize(
						Reader
					) as ManifestCacheBinding;

				if (binding != null)
					_bindings.Add(binding);
				else
					throw new ArgumentException(
							"E3190-05: manifest cache binding expected."
						);
			}
			catch (Exception e)
			{
				Warning(
					"W3190-04: manifest cache binding parsing error [" + e.GetType().Name + "].",
					e
				);
			}
		}
	}
}
