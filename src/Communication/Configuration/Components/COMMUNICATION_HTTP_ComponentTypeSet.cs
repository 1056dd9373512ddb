/*
 * Groups the HTTP client types WebClient and WebRequestFactory into one static type array.
 */
using System;
using Communication.Client.HTTP;

namespace Communication.Configuration.Components;

class COMMUNICATION_HTTP_ComponentTypeSet
{
    static readonly Type[] _types = new Type[] {
        typeof(WebClient),
        typeof(WebRequestFactory)
    };
}
