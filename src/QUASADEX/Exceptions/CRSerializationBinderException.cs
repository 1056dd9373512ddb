using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a serialized data could not be deserialized due to lack of information to do so.
    /// </summary>
    public class CRSerializationBinderException : Exception, IGeneralException

    {
        /// <exclude/>
        public CRSerializationBinderException( string message )
            : base( message )
        {
        }
    }
}
