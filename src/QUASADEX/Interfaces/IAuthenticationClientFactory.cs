/*
 * Creates an HTTP authentication client for a URI, a cookie collection and an acting principal.
 */
using System;
using Common;

namespace QUASADEX.Interfaces
{

[ObjectFactory]
public interface IAuthenticationClientFactory
{
    IWebClientAuthentication CreateHttpAuthenticationClient(Uri uri, IWebCookieCollection cookies, IPrincipalHandle actor);
}
}
