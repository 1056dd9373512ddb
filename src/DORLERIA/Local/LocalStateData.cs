/*
 * Holds one file's recorded write time and its content digest.
 */
using System;

namespace DORLERIA.Local
{
    internal class LocalStateData
    {
        public DateTime ChangeTime;
        public byte[] Digest;
    }
}
