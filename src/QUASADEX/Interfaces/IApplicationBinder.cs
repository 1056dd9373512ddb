/*
 * Binds an untyped location to an untyped object.
 */
namespace QUASADEX.Interfaces
{

public interface IApplicationBinder
{
    object BindToObject(object location);
}
}
