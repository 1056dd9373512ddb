namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A binding of a router to an end point.
    /// </summary>
    public interface IRouterBinding
    {
    }
}
