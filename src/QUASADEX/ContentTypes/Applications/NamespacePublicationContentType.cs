/*
 * Groups several application content types: three derive from NamespacePublicationContentType, so
 * a match on that base covers all three, while the others derive straight from ContentType.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Applications
{
    [MimeType("x-quasadex/2106")]
    public class WorkspaceChainContentType:ContentType {}

    /// <summary>
    /// Has no MIME attribute of its own;
    /// ContentTypeSet.Contains(typeof(NamespacePublicationContentType)) is true for a set holding
    /// any of its three subclasses.
    /// </summary>
    public class NamespacePublicationContentType:ContentType {}

    [MimeType("x-quasadex/T4O4Q2OKEJVF2BSFLFS6JHCFBGYWMCJR")]
    public class NamespacePublicationParticipantContentType:NamespacePublicationContentType {}

    [MimeType("x-quasadex/KEIS42LBF2T7VWGZZZ62TTPQRNRTXGZX")]
    public class NamespacePublicationPointerContentType:NamespacePublicationContentType {}

    [MimeType("x-quasadex/2TENSYUUUQMBSARXUNKTUOMM3EUY7ORZ")]
    public class NamespacePublicationSnapshotContentType:NamespacePublicationContentType {}

    [MimeType("x-quasadex/2119-sur-retention"), SerializationSyntax(SyntaxIdentifier.QUASADEX230Retention)]
    public class CubeSurRetentionReportContentType:ContentType {}
}
