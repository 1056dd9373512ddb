/*
 * Collects a fixed list of manifest, cache, content, contact, result and serializer types and
 * hands it out through ITypeSet.GetTypes, so whatever consumes type sets can pick these types up
 * as one group.
 */
using System;
using System.Collections.Generic;

using DORLERIA.Configuration;
using DORLERIA.Configuration.Components;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Publications.Transformations;
using DORLERIA.Serialization;

using Common;

namespace DORLERIA.Configuration.Components
{
	internal class DORLERIA_MANIFEST_ComponentTypeSet : ITypeSet
	{
		static readonly Type[] _types =
		{
			typeof(IPublicationManifest),
			typeof(XmlManifestDocument),
			typeof(XmlManifestFactory),
			typeof(DORLERIAManifestCache),
			typeof(CopyContent),
			typeof(TextReplacements),
			typeof(IContactManager),
			typeof(AnnouncementResult),
			typeof(PublicationResultCollection),
			typeof(ManifestExtensions),
			typeof(AnchorDataSerializer),
		};
		/// <summary>
		/// Every call yields the same static array instance, so the contents and order of the set
		/// are fixed for the life of the process.
		/// </summary>
		public IEnumerable<Type> GetTypes() => _types;
    }
}
