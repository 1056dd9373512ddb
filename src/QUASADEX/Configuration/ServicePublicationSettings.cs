/*
 * ValidityInterval is 1.0 × 60 × 60 = 3600; RefreshInterval is 3600 / 40 = 90.
 */
namespace QUASADEX.Configuration
{
    public static class ServicePublicationSettings
    {
        public const double ServicePublicationValidityInterval = 1.0 * 60 * 60;
        public const double ServicePublicationRefreshInterval = ServicePublicationValidityInterval / 40.0;
    }
}
