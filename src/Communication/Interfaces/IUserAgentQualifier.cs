/*
 * Describes a client user agent through read-only properties: browser and device kind, language,
 * cookie use, file-system redirector detection, and its application, version and original text.
 */
namespace Communication.Interfaces
{
    using global::Common;

    [ObjectFactory]
    public interface IUserAgentQualifier
    {
        bool DisableCookies { get; }

        bool IsMozilla { get; }

        bool IsMobile { get; }

        string Language { get; }

        bool IsWindowsRedirector { get; }

        bool IsOSXRedirector { get; }

        bool IsDAVFSRedirector { get; }

        string OriginalString { get; }

        string Application { get; }

        string  Version { get; }
    }
}
