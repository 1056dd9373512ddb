namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ControllerObjectExistsException : ControllerException
    {
        /// <exclude/>
        public ControllerObjectExistsException( object controller, string message )
            : base( controller, message, 8 )
        {
        }
    }
}
