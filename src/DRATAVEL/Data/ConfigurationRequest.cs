using System;

namespace DRATAVEL.Data
{
    /// <summary>
    /// A repository configuration action with its arguments.
    /// </summary>
    public class ConfigurationRequest
    {
        public ConfigurationAction Action;

        public int Argument1;

        public string Argument2S;

        public byte[] Argument2Key;

        public DateTime Timestamp;
    }
}
