/*
 * Declares a method that reads content through a Pop3ClientReadStream into a buffer.
 */
using Communication.Client.POP3.Implementation;

namespace Communication.Client.POP3.Abstract
{
    interface IPop3ClientToStream
    {
        int ReadContent(Pop3ClientReadStream crs, byte[] buffer, int offset, int count);
    }
}
