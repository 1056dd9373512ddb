/*
 * Checks repository connectivity once, synchronously, and returns nothing.
 */
namespace DORLERIA.Repositories {
    public interface IRepositoryConnectivity {
        void CheckConnectivity();
    }
}
