using System;
namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a requisite could not be retrieved after applying the requisite rule.
    /// </summary>
    public class RequisiteUnavailableException : Exception
    {
        /// <exclude/>
        public RequisiteUnavailableException( string message )
            : base( message )
        {
        }
    }
}
