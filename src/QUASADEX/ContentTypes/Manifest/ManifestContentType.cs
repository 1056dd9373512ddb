/*
 * Four server and session descriptor types, each a bare ContentType subclass distinguished only by
 * a JSON-flavoured MIME string, with no extension or serialization syntax attribute.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Manifest
{
    [MimeType ("application/json+quasadex-manifest-server")]
    public class ServerManifestContentType : ContentType { }

    [MimeType ("application/json+quasadex-session-authentication-data")]
    public class SessionAuthenticationDataContentType : ContentType {}

    [MimeType ("application/json+quasadex-shared-session-descriptor")]
    public class SharedSessionDescriptorContentType : ContentType { }

    [MimeType ("application/json+quasadex-manifest-session")]
    public class SessionManifestContentType : ContentType { }
}
