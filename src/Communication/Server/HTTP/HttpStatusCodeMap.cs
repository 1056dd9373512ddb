/*
 * Turns an HTTP status code into a "code reason" text such as "404 Not Found", using a fixed table
 * built once in the static constructor.
 */
using System.Collections.Generic;

namespace Communication.Server.HTTP
{
    internal class HttpStatusCodeMap
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        private static Dictionary<int, string> _statuscodemap;

        static HttpStatusCodeMap()
        {
            _statuscodemap = new Dictionary<int, string>();

            _statuscodemap[200] = "200 OK";
            _statuscodemap[201] = "201 Created";
            _statuscodemap[204] = "204 No Content";
            _statuscodemap[207] = "207 Multi-Status";
            _statuscodemap[302] = "302 Found";
            _statuscodemap[304] = "304 Not Modified";
            _statuscodemap[400] = "400 Bad Request";
            _statuscodemap[401] = "401 Unauthorized";
            _statuscodemap[403] = "403 Not Allowed";
            _statuscodemap[404] = "404 Not Found";
            _statuscodemap[405] = "405 Method Not Allowed";
            _statuscodemap[409] = "409 Conflict";
            _statuscodemap[412] = "412 Destination Exists";
            _statuscodemap[415] = "415 Unsupported media type";
            _statuscodemap[423] = "423 Resource Locked";
            _statuscodemap[500] = "500 Server Error";
            _statuscodemap[501] = "501 Not Implemented";
            _statuscodemap[503] = "503 Service Unavailble";
        }

        public static string TranslateStatus(int status)
        {
            string txt;
            // Codes missing from the table get the generic reason "Server Error", so 418 gives
            // "418 Server Error"; the "000" format pads short codes, so 5 gives "005 Server
            // Error".
            if (false == _statuscodemap.TryGetValue(status, out txt))
                txt = status.ToString("000") + " Server Error";
            return txt;
        }
    }
}
