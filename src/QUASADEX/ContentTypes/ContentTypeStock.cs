/*
 * Lists, in a fixed order grouped by category, the content types that make up the stock: abstract
 * roots, text, web, image, media, source code, executables, application, security, manifests and
 * document formats. GetTypes is an iterator, so each enumeration runs the sequence afresh and
 * builds nothing until it is read. Entries are types, not instances. CollectionContentType and
 * MultipartContentType are abstract, so not every entry can be instantiated, which is what
 * ContentTypeSet.Add(Type) would try to do.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.ContentTypes.Audio;
using QUASADEX.ContentTypes.Executables;
using QUASADEX.ContentTypes.Image;
using QUASADEX.ContentTypes.Manifest;
using QUASADEX.ContentTypes.Platform;
using QUASADEX.ContentTypes.Security;
using QUASADEX.ContentTypes.Text;
using QUASADEX.ContentTypes.Video;
using QUASADEX.ContentTypes.Web;
using QUASADEX.StereoTypes.Accounting;
using QUASADEX.StereoTypes.Publications;
using Common;

namespace QUASADEX.ContentTypes
{
    /// <summary>
    /// Describes the available QUASADEX-CANON ContentType's available.
    /// </summary>
    public class ContentTypeStock:ITypeSet
    {
        /// <summary>
        /// A declared type is in the stock only if it is yielded here; for example,
        /// X509CertificateContentType, PfxContentType and the mixed and alternative multipart types
        /// are declared but not listed.
        /// </summary>
        [GeneratorIgnore()]
        public IEnumerable<Type> GetTypes ()
        {
            // abstracts
            yield return typeof(AnyContentType);
            // Abstract category type: it can be matched against, for example through
            // ContentTypeSet.Contains(Type), but it cannot be instantiated.
            yield return typeof(CollectionContentType);
            yield return typeof(ContentType);
            // Its parameterless constructor leaves FileExtension and MIME null; only the
            // two-argument constructor fills them.
            yield return typeof(UnspecifiedContentType);

            // Text
            yield return typeof (PlainTextContentType);
            // Shares its MIME string with UnspecifiedContentType, so the two can be told apart by
            // type, not by MIME string.
            yield return typeof (OctetStreamContentType);
            yield return typeof (XmlContentType);
            yield return typeof (XmlSchemaContentType);
            yield return typeof (XmlTextContentType);
            yield return typeof (XsltContentType);
            yield return typeof (SignatureContentType);
            yield return typeof (CommandSignatureContentType);
			yield return typeof (HtmlContentType);
			yield return typeof (JsonContentType);
			yield return typeof (CssStylesheetContentType);

			// Web
			yield return typeof (MultipartContentType);
			yield return typeof (MimeMessageContentType);
			yield return typeof (WebFormContentType);
			yield return typeof (MultipartFormDataContentType);

            // other text
            yield return typeof (DnsZoneFileContentType);

            // image
            yield return typeof (ImageContentType);
            yield return typeof (PngImageContentType);
            yield return typeof (JpegImageContentType);
            yield return typeof (SvgImageContentType);
            yield return typeof (GifImageContentType);
            yield return typeof (EpsImageContentType);
            yield return typeof (IconImageContentType);

            // audio/video
            yield return typeof (AudioContentType);
            yield return typeof (Mp3ContentType);
            yield return typeof (VideoContentType);
            yield return typeof (Mp4VideoContentType);
            yield return typeof (MovVideoContentType);

            // source code
            yield return typeof (SourceCodeContentType);
            // The source-code entries through SQLSourceCodeContentType all derive from
            // SourceCodeContentType, either directly or through StylesheetContentType,
            // MarkupContentType or XmlContentType.
            yield return typeof (CSharpSourceCodeContentType);
            yield return typeof (TypeScriptSourceCodeContentType);
            yield return typeof (StylesheetContentType);
            yield return typeof (JavaScriptContentType);
            yield return typeof (MarkupContentType);
            yield return typeof (ApplicationXmlContentType);
            yield return typeof (SQLSourceCodeContentType);

            // UserExecutableContentType is the base of ProgramExecutableContentType; the library
            // and program-database types sit beside it under the abstract ExecutableContentType.
            yield return typeof (UserExecutableContentType);
            yield return typeof (ProgramExecutableContentType);
            yield return typeof (LibraryExecutableContentType);
            yield return typeof (ProgramDatabaseContentType);

            // application
            yield return typeof (CsvContentType);
            yield return typeof (CompressedContentType);
            yield return typeof (ZipArchiveContentType);
            // Both publication types are SecurityContentType subclasses that also implement
            // PublicationContentType.
            yield return typeof (EncodedPublicationContentType);
            yield return typeof (EncryptedPublicationContentType);
            yield return typeof (KeyFreshnessContentType);

            // security
            yield return typeof (DomainManifestProtocolContentType);
            yield return typeof (IGRA3CertificatePublicationContentType);
            yield return typeof(ECICertificateContentType);
            yield return typeof (AuthenticationProtocolContentType);
            // This type and the next one are internal classes, yet callers outside the assembly
            // still receive their Type objects through this list.
            yield return typeof (CertificateAuthorityProtocolContentType);
            yield return typeof (RemotePrincipalProtocolContentType);
            yield return typeof (KeyExchange1675ContentType);
            yield return typeof(CredentialPublicationContentType);
            yield return typeof (SettingsPublicationContentType);

            // platform/manifests
            yield return typeof (SessionManifestContentType);
            yield return typeof (ServerManifestContentType);
            yield return typeof (SessionAuthenticationDataContentType);
            yield return typeof (SharedSessionDescriptorContentType);

            // quasadex content
            yield return typeof (QuasadexBinaryContentType);
            yield return typeof (CfslSourceCodeContentType);
            yield return typeof (QuasadexWorkspaceTemplateContentType);

            // dorleria
            yield return typeof (DorleriaChangeSetContentType);
            yield return typeof (DorleriaCompressedChangeSetContentType);
            yield return typeof (KeywordIndexContentType);
            yield return typeof (CubeRestContentType);

            // industry
            yield return typeof (AccountingTransferContentType);

            // industry publications
            yield return typeof(AccountingSchemeMembershipPublication);

            // platform
            yield return typeof(VisualStudioProjectFileContentType);
            yield return typeof(VisualStudioCppProjectFileContentType);

            yield return typeof(PdfContentType);
            yield return typeof(MsWordContentType);
            yield return typeof(MsExcelContentType);
            yield return typeof(MsPowerPointContentType);
        }
    }
}
