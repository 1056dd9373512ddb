using System;

namespace Communication.Interfaces
{
    /// <summary>
    /// Represents an potential external host name
    /// </summary>
    public class HostProfile
    {
        public string HostName { set; get; }

        /// <summary>
        /// URL that will specifically refer to the external (client) representation of the session
        /// </summary>
        public string ExternalURL { set; get; }

        /// <summary>
        /// A location that will likely be returned to a client (e.g. by the login command) that 'thinks' the session is 
        /// local to its own network.   This should be set by the server to the current http scheme, server name and local port of the site
        /// </summary>
        public Uri SiteLocation { set; get; }

        /// <summary>
        /// The parameterless constructor leaves every property null, so callers must fill in
        /// HostName, ExternalURL and SiteLocation themselves.
        /// </summary>
        public HostProfile () { }

        public HostProfile(string hostname, bool secure=false) : this ()
        {
            this.HostName = hostname;
            var hp = secure ? "https:": "http:";
            this.ExternalURL = hp + "//" + hostname + "/";
        }
    }
}
