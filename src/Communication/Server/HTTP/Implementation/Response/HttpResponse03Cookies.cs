/*
 * Keeps the response's cookies, one per name, and writes them into the header as Set-Cookie lines
 * when the header is composed. Cookies may only be set while the state allows header writing, and
 * both setting and composing happen under StateLock.
 */
using Communication.Server.HTTP.Abstract;
using Common;
using System;
using System.Linq;
using System.Text;
using System.Web;

namespace Communication.Server.HTTP.Implementation.Response
{
    /// <summary>
    /// Base class for HTTP responses that need to be sent back as an answer to HTTP
    /// request from server. 
    /// </summary>
    public abstract class HttpResponse03Cookies : HttpResponse02Header
    {
        private readonly HttpCookieCollection _cookies;

        public HttpResponse03Cookies()
        {
            _cookies = new HttpCookieCollection();
        }

        public override void SetCookie(HttpCookie cookie)
        {
            lock (StateLock)
            {
                if (State is IAllowHeaderWriting)
                {
                    // A cookie whose name is already present replaces the earlier one instead of
                    // adding a second entry.
                    if (_cookies.Get(cookie.Name) == null)
                    {
                        _cookies.Add(cookie);
                    }
                    else
                    {
                        _cookies.Set(cookie);
                    }
                }
                else
                {
                    throw new InvalidOperationException("E2623-10: HTTP headers were already written.");
                }
            }
        }

        protected override void OnComposeHeader(StringBuilder s)
        {
            // Base output comes first, so the cookie lines follow any header text added by the
            // classes below.
            base.OnComposeHeader(s);

            lock (StateLock)
            {
                foreach (var k in _cookies.Keys)
                {
                    var c = _cookies[k as string];

                    s.AppendFormat("Set-Cookie: {0}", c.Name);
                    s.AppendFormat("={0}", c.Value);

                    // DateTime.MinValue marks no expiry, giving a session cookie. Any other time
                    // is converted to UTC and written in RFC 1123 form.
                    if (c.Expires != DateTime.MinValue)
                    {
                        s.AppendFormat("; Expires={0}", c.Expires.ToUniversalTime().ToString("r"));
                    }

                    if (!string.IsNullOrEmpty(c.Domain))
                    {
                        s.AppendFormat("; Domain={0}", c.Domain);
                    }

                    if (!string.IsNullOrEmpty(c.Path))
                    {
                        s.AppendFormat("; Path={0}", c.Path);
                    }

                    if (c.Secure)
                    {
                        s.Append("; Secure");
                    }

                    if (c.HttpOnly)
                    {
                        s.Append("; HttpOnly");
                    }

                    // Each cookie ends its own CRLF-terminated line. For example, name sid, value
                    // 42, Path / and HttpOnly give "Set-Cookie: sid=42; Path=/; HttpOnly".
                    s.AppendFormat("\r\n");
                }
            }
        }
    }
}
