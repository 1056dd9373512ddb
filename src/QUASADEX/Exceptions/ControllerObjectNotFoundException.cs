namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ControllerObjectNotFoundException : ControllerException
    {
        /// <exclude/>
        public ControllerObjectNotFoundException( object controller, string message )
            : base( controller, message, 7 )
        {
        }
    }
}
