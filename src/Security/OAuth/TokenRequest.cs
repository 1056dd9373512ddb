using System;

namespace Security.OAuth
{
    public class TokenRequest
    {
        public String URI;
        public String UserName;

    }
}
