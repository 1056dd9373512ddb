/*
 * Stream protection that wraps a stream to protect or unprotect it. Options, which default to
 * null, can omit the IV or the tag.
 */
using System.IO;

namespace Security.Interfaces
{
    public class StreamProtectOptions
    {
        public bool OmitIV;
        public bool OmitTag;
    }

    public interface ISecurityStreamProtection: ISecurityProperties
    {
        Stream Protect( Stream stream, StreamProtectOptions options = null );
        Stream UnProtect( Stream stream, StreamProtectOptions options = null );
        bool IsRandomAccessSupported { get; }
    }
}
