/*
 * Holds an OAuth2 service's name, server URL, client ID and client secret as plain settable
 * properties with no validation.
 */
using Common;

using Communication.Interfaces;

namespace Communication.Server.DIGID
{
    ///<summary>Service profile for OAuth2 authentication.</summary>
    public class OAuthServiceProfile: IOAuth2ServiceProfile
    {
        #region IOAuth2ServiceProfile

        public string Name { get; set; }
        public string ServerURL { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }

        #endregion
    }
}
