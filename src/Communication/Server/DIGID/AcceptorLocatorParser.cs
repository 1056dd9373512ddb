namespace Communication.Server.DIGID
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Identity;
    using QUASADEX.Commands.Identity.Locators;

    internal class AcceptorLocatorParser
    {
        /// <summary>
        /// Reads a remote locator written as the locator syntax has it, "name AT location"; any
        /// other text gives no locator.
        /// </summary>
        public IEnumerable<IdentityLocator> Parse(string argument)
        {
            var parts = (argument ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3 || !string.Equals(parts[1], "AT", StringComparison.OrdinalIgnoreCase))
                return Enumerable.Empty<IdentityLocator>();
            var location = new ServiceLocator();
            location.AddHandleEndPoint(parts[2]);
            return new IdentityLocator[] { new RemoteIdentityLocator { Name = parts[0], Location = location } };
        }
    }
}
