/*
 * Hands out a cookie container that is typed only as object.
 */
namespace QUASADEX.Interfaces
{
    public interface ICookieContainerSite
    {
        #region Methods

        object GetCookieContainer();

        #endregion

    }
}
