/*
 * Holds an access token, its type, lifetime and refresh token.
 */
using System;

namespace Security.OAuth
{
    public class AccessToken
    {
        public String access_token;
        public String token_type;
        public int expires_in;
        public String refresh_token;
    }
}
