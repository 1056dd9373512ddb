using System;

namespace Communication.Server.HTTP.Implementation.Session.WebSession00Abstract
{
    /// <summary>
    /// Remembers that an item was not found in storage, so it is not looked up again until the
    /// placeholder expires.
    /// </summary>
    public class UnmatchedItemPlaceholder
    {
        public const double Lifetime = 60;

        private readonly DateTime _created = DateTime.UtcNow;

        public bool IsExpired => _created.AddSeconds(Lifetime) < DateTime.UtcNow;
    }
}
