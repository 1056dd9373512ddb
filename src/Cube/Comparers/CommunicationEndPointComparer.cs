using Common;
using Cube.Interface;
using System.Collections.Generic;

namespace Cube.Comparers
{
    /* --------------------------------------------------------------------- */
    /// 
    /// CommunicationEndPointComparer
    /// 
    /// <summary>
    /// 通信端点の比較機能を提供するためのクラスです。
    /// IEqualityComparer
    /// インターフェースの実装を提供します。
    /// </summary>
    /// 
    /* --------------------------------------------------------------------- */
    public class CommunicationEndPointComparer :
        IEqualityComparer<CommunicationEndPoint>
    {
        /* ----------------------------------------------------------------- */
        ///
        /// Equals
        ///
        /// <summary>
        /// 指定された通信端点の比較を行います。
        /// </summary>
        ///
        /// <remarks>
        /// 比較にはIPアドレスとポート、または URL の値を使用しています。
        /// </remarks>
        ///
        /* ----------------------------------------------------------------- */
        public bool Equals(CommunicationEndPoint x, CommunicationEndPoint y)
        {
            // Two UDP endpoints are equal only when their address bytes and their port both match.
            if (x is UdpCommunicationEndPoint ux &&
                y is UdpCommunicationEndPoint uy)
            {
                return
                    ByteArrayComparer.CompareS(ux.Address, uy.Address) == 0 &&
                    ux.Port == uy.Port;
            }

            // Two URL endpoints are compared by ordinal string equality on the URL, so differences
            // in case or a trailing slash make them unequal.
            if (x is UrlCommunicationEndPoint ex &&
                y is UrlCommunicationEndPoint ey)
            {
                return
                    ex.URL == ey.URL;
            }

            // Any other pairing is unequal, including a UDP endpoint against a URL endpoint.
            return false;
        }

        /* ----------------------------------------------------------------- */
        ///
        /// GetHashCode
        ///
        /// <summary>
        /// Gets the hash code of the specified argument.
        /// </summary>
        ///
        /// <remarks>
        /// GetHashCode is called to get key of the dictionary and the
        /// value of search speeds. Therefore, the efficiency of the method
        /// is directly affected on the environment.
        /// </remarks>
        ///
        /* ----------------------------------------------------------------- */
        public int GetHashCode(CommunicationEndPoint argument)
        {
            // The hash uses the same fields as Equals, so equal endpoints always hash alike.
            // Example: an address hash of 100 and port 80 give 100 + 7 * 80 = 660.
            var ud = argument as UdpCommunicationEndPoint;
            if (ud != null) return
                ByteArrayComparer.GetHashCodeStatic(ud.Address) + 7 * ud.Port.GetHashCode();

            // For a URL endpoint the hash is the string hash of the URL, which matches the ordinal
            // comparison in Equals.
            var url = argument as UrlCommunicationEndPoint;
            if (url != null) return
                url.URL.GetHashCode();

            // Other endpoint kinds fall back to the object's own hash. This is still consistent,
            // because Equals never reports such endpoints as equal.
            return argument.GetHashCode();
        }
    }
}
