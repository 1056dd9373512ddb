/*
 * Base for HTTP clients of DIGID services. It holds a target Location and an optional bearer
 * access token, and it builds HttpClient instances that all share one lazily created
 * HttpClientHandler with redirects and cookies enabled. The cookie container is either the one
 * assigned through Cookies or a private one created on first use. The handler takes whichever
 * container is current when it is first built, so Cookies must be set before the first
 * CreateHttpClient call. Subclasses log through Trace and Warning, which put the client's type
 * name in the header, and use CreateNonce for random values.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Common;
using Serialization;

namespace DORLERIA.Security.Abstract
{
  public abstract class DigidServiceClient : IDisposable
  {
    public DigidServiceClient()
    {
      _privatecookies = new Lazy<CookieContainer>(() => new CookieContainer());
      _httphandler = new Lazy<HttpClientHandler>(ValidateHttpHandler);
    }

    public virtual bool Verbose => false;

    public string AccessToken { get; set; }

    public Uri Location { get; set; }

    public string URI => Location?.ToString() ?? string.Empty;

    public override string ToString()
    {
      return GetType().Name;
    }

    public CookieContainer Cookies
    {
      // An assigned container wins over the private one; assigning null falls back to the private
      // container.
      get => _givencookies ?? _privatecookies.Value;
      set => _givencookies = value;
    }

    protected void Trace(bool condition, string message, params object[] data)
    {
      if (condition)
        Log.Create(LogSeverity.Trace).WithHeader("[{0,-30}] {1}", this, message)
          .WithData(data).Submit();
    }

    protected void Warning(bool condition, string message, params object[] data)
    {
      if (condition)
        Log.Create(LogSeverity.Warning).WithHeader("[{0,-30}] {1}", this, message)
        .WithData(data).Submit();
    }

    HttpClientHandler ValidateHttpHandler()
    {
      var result = new HttpClientHandler();

      result.AllowAutoRedirect = true;
      // Read once, when the handler is first built; a later assignment to Cookies does not reach
      // this handler.
      result.CookieContainer = Cookies;
      result.UseCookies = true;

      return result;
    }

    protected HttpClientHandler HttpHandler => _httphandler.Value;

    readonly Lazy<CookieContainer> _privatecookies;
    CookieContainer _givencookies;

    private readonly Lazy<HttpClientHandler> _httphandler;

    #region IDisposable Support
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
    #endregion

    protected string GetAuthHeaderName()
    {
      // The header name depends only on the URI prefix: that one host gets X-Authorization, and
      // every other location, including an empty URI, gets Authorization.
      return URI.StartsWith("https://bralera.com") ? "X-Authorization" : "Authorization";
    }

    protected string CreateNonce(int bytes)
    {
      // Fills the given number of bytes from the cryptographic random generator before ToHex turns
      // them into text.
      var rnd = new byte[bytes];
      var rng = RandomNumberGenerator.Create();

      rng.GetBytes(rnd);

      return rnd.ToHex();
    }

    protected HttpClient CreateHttpClient()
    {
      // Passing false keeps the shared handler alive when this HttpClient is disposed, so later
      // clients can still use it.
      var result = new HttpClient(HttpHandler, false);

      // Without a token the client is still returned, only with a warning and no authorization
      // header.
      if (!String.IsNullOrWhiteSpace(AccessToken))
        result.DefaultRequestHeaders.Add(GetAuthHeaderName(), "Bearer " + AccessToken);
      else Warning(true, "W4988-12: DIGID service " + Location?.ToString().Quote() + " client may need access-token.");

      return result;
    }
  }

}
