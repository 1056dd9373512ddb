/*
 * Plain exception type, built either empty or from a message alone.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class BackupFormatException : Exception
    {
        public BackupFormatException()
        {
        }

        public BackupFormatException(string message)
            : base(message)
        {
        }
    }
}
