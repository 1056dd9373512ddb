using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Common;
using Communication.Client.DNS;
using Communication.Diagnostics;

namespace Communication.Client.HTTP;

/// <summary>
/// Represents a static (utility) class that generates WebRequests for the
/// caller.
/// </summary>
public static class WebRequestFactory
{
    /// <summary>
    /// This field has no locking, so concurrent first calls may log the warning more than once.
    /// </summary>
    static bool _wasreportednotranslate;
    static bool DisableHostFileEmulator =>
        ClassTrace.IsTraceEnabled(typeof(DisableHostFileEmulatorTraceFlag));
    static bool IsTranslateURISupported
    {
        get {
            // Host-name translation is skipped on Unix or when the disable trace flag is set.
            return
                (!OperatingSystemDetector.IsUnix) &&
                (!DisableHostFileEmulator);
        }
    }

    /// <summary>
    /// Creates an http web request.
    /// </summary>
    /// <param name="url">    . </param>
    /// <param name="origin"> Source for the. </param>
    /// <returns> The new http request. </returns>
    public static System.Net.HttpWebRequest CreateHttpRequest(
        string url,
        object origin)
    {
        return
            CreateHttpRequest(new Uri(url), origin);
    }

    /// <summary>Creates an http web request.</summary>
    /// <param name="uri">     URI of the resource.     </param>
    /// <param name="origin">  Source for the.          </param>
    /// <returns> The new http request. </returns>
    public static System.Net.HttpWebRequest CreateHttpRequest(
        Uri uri,
        object origin)
    {
        // The switch blocks every request made through this factory, including those from
        // WebClient, with NotSupportedException.
        if (ClassTrace.IsTraceEnabled(typeof(WebRequestFactoryDisableFlag)))
        {
            Log.Warning(
                "{0}",
                $"W2632-08: WEB request factory disabled, request for " +
                $"{uri?.ToString().Quote()} fails.");

            throw new NotSupportedException(
                "E2631-13: WEB request factory disabled.");
        }

        var request         = default(System.Net.HttpWebRequest);
        // Captured before translation so the Host header keeps the name the caller asked for, even
        // when the connection goes to a translated address.
        var uriHostTitle    = $"{uri.Host}:{uri.Port}";

        // TRANSLATE HOST IF DNSMANAGER.FILENAMES ARE ASSIGNED.

        if (IsTranslateURISupported)
            uri = HostsFileEmulator.TranslateURIHostName(uri);
        else if (false == _wasreportednotranslate) {
            _wasreportednotranslate = true;
            Log.Warning(
                "W2803-09: WEB request factory host file emulation was " +
                "disabled (reported once).");
        }

        // CREATE TARGET AND PROVIDED ORIGIN-HOST...

        request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
        // Setting Host to "name:port" keeps name-based virtual hosting working after the URI host
        // is rewritten.
        request.Host = uriHostTitle;                                    // PASS TO MANAGE MULTIPLE HOSTS WITH SAME IP (E.G., UNSPECIFIED/0.0.0.0).

        // THE STANDARD CERTIFICATE CHECK IS ONLY ATTACHED FOR THE DEFAULT
        // RESOLVER; OTHERWISE THE CERTIFICATES DO NOT MATCH THE INTENDED
        // HOSTPORT AND NO CALLBACK IS SET HERE.

        if (DnsManager.UseDefaultResolver)
            request.ServerCertificateValidationCallback += CheckCertificate;

        if (ClassTrace.IsTraceEnabled(typeof(WebRequestFactory)))
        {
            // Only a type name is logged, never the origin object itself; a Type logs its own
            // name.
            origin = ValidateOrigin(origin);

            Log.Create(LogSeverity.Debug).
                WithHeader(
                    "M2491-01: <===== {0,-30} ===== {1} ({2})",
                    origin,
                    uri,
                    uriHostTitle).
                Submit();
        }

        return request;
    }

    /// <summary>
    /// Validate origin.
    /// </summary>
    /// <param name="origin"> Origin of the. </param>
    /// <returns> An object. </returns>
    static object ValidateOrigin(object origin)
    {
        if (origin is Type t)
            origin = t.Name;
        else if (origin is not null)
            origin = origin.GetType().Name;
        else
            origin = "(not set)";
        return origin;
    }

    /// <summary>
    /// Checks the server certificate; rejects it and logs a warning when
    /// there are SSL policy errors.
    /// </summary>
    /// <param name="sender"> The object that holds the validation state. </param>
    /// <param name="certificate"> The remote certificate. </param>
    /// <param name="chain"> The certificate chain. </param>
    /// <param name="errors"> The SSL policy errors. </param>
    /// <returns> <see langword="true" /> if there are no policy errors. </returns>
    static bool CheckCertificate(
        object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors errors)
    {
        // Any policy error, such as a name mismatch or an untrusted chain, rejects the connection,
        // so the request fails.
        if (errors != 0)
        {
            Log.CreateRestraint().
                WithHeader("W5250-18: certificate check was not performed.").
                Submit();
            return false;
        }

        return true;
    }
}
