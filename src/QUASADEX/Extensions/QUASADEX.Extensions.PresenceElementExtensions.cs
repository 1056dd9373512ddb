/*
 * Extends a base key with a network presence's locator and kind; for example, "pub" with locator
 * "L" and kind "K" becomes "pub:L:K".
 */
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Publication.Presence;

namespace QUASADEX.Extensions
{
    public static class PresenceElementExtensions
    {
        public static string BuildPublicationKey(this PresenceElement presence, string lefturi)
        {
            if (presence is NetworkPresenceElement netpresence)
            {
                lefturi += $":{netpresence.Locator}";
                if (netpresence.Kind != null) lefturi += $":{netpresence.Kind}";
            }
            return lefturi;
        }
    }
}
