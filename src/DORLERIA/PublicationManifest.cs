/*
 * Defines a manifest as a read-only view of its identity, access control, keywords, participants,
 * publications, repositories, services and transformation rules, plus a template interface that
 * adds the methods for changing those properties. XmlManifestFactory returns templates from Read,
 * Create and Clone, and Clone takes the read-only view back in. Both interfaces are exposed as
 * properties and methods only, so how values are stored is left to the implementing document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;

using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Serialization;

using Common;
using Common.Xml;

namespace DORLERIA
{
	public interface IPublicationManifest
	{
		PublicationACL AccessControl { get; }
		IEnumerable<byte[]> Anchors { get; }
		string Author { get; }
		string CollectionURI { get; }
		ManifestKind CollectionTemplate { get; }
		string CommonName { get; }
		string Description { get; }
		string DisplayName { get; }
		/// <summary>
		/// XmlManifestFactory.Read attaches this to its warning when schema validation fails.
		/// </summary>
		Exception Error { get; }
		IEnumerable<string> KeywordTexts { get; }
		IEnumerable<ManifestKeyword> Keywords { get; }
		string MainContentURI { get; }
		string ManifestKindText { get; }
		IEnumerable<SharingParticipant> Participants { get; }
		string PublicationIdentifier { get; }
		IEnumerable<PublicationResult> Publications { get; }
		DateTime PublicationDate { get; }
		IEnumerable<string> Publishers { get; }
		PublisherInfo PublisherInfo { get; }
		IEnumerable<PublicationReference> References { get; }
		IEnumerable<string> Repositories { get; }
		IEnumerable<ServiceDescriptor> Services { get; }
		ManifestKind Template { get; }
		TransformationRules Transformations { get; }

		IEnumerable<PublicationResult> GetNotifications(SharingParticipant sp);
		string GetPropertyText(string argument);
		bool GetPropertyBoolean(string propname);
		void Save(Stream s);
		/// <summary>
		/// Used by XmlManifestFactory.Read to include the whole document in its validation warning.
		/// </summary>
		string ToDebugString();
		void ValidateSchema();
	}
}

namespace DORLERIA.Manifest
{
	/// <summary>
	/// Extends the read-only view with setters, adders and removers, so any template can also be
	/// passed where a plain manifest is expected.
	/// </summary>
	public interface IPublicationManifestTemplate : IPublicationManifest
	{
		void AddAnchor(byte[] anchor);
		void AddKeywords(IEnumerable<ManifestKeyword> keywords);
		void AddReference(PublicationReference pubref);
		void AddRepository(string location);
		void AddRepositories(IEnumerable<string> location);
		void RemoveRepository(string location);
		void AddParticipant(SharingParticipant participant);
		void AddParticipants(SharingGroup sgroup);
		void ClearKeywords();
		bool RemoveParticipant(string username);
		void RemoveProperty(string propname);
		void SetPropertyText(string propname, string textvalue, bool required = false, bool append = false);
		void SetPermission(string username, PublicationPermission permission);
		void SetPermissions(PublicationACL acl, bool replace = false);
		void SetPublications(IEnumerable<PublicationResult> publications, SharingParticipant sp = null);
		void SetPublisherInfo(PublisherInfo info);
		void SetPublishers(IEnumerable<string> locations);
		/// <summary>
		/// Two overloads: one takes raw keyword strings, the other ready-made ManifestKeyword
		/// values.
		/// </summary>
		void SetKeywords(params string[] text);
		void SetKeywords(IEnumerable<ManifestKeyword> keywords);
		void SetServices(IEnumerable<ServiceDescriptor> services);
	}
}
