using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using QUASADEX.Commands.Errors;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// An AggregateException that can carry a list of ErrorInfo values and a single Info value.
    /// </summary>
    public abstract class ErrorInfoException : AggregateException, IExceptionWithExtendedErrorInfos
    {
        /// <summary>
        /// Every constructor except the one taking a single ErrorInfo sets this to an array; that
        /// one leaves it null.
        /// </summary>
        public ErrorInfo[] Errors { get; private set; }

        /// <exclude />
        public ErrorInfoException( string message )
            : base( message )
        {
            Errors = new ErrorInfo[] {};
        }

        /// <exclude />
        public ErrorInfoException( string message, Exception ex )
            : base( message, ex )
        {
            Errors = new ErrorInfo[] {};
        }

        /// <exclude />
        public ErrorInfoException( string message, IEnumerable<Exception> inner )
            : base( message, inner )
        {
            Errors = new ErrorInfo[] { };
        }

        /// <exclude />
        public ErrorInfoException( ErrorInfo error, IEnumerable<Exception> inner )
            : base( error.Message, inner )
        {
            // The given error is kept as Info; its children arrive as the inner exceptions, so
            // Errors stays empty and GetErrorInfo does not record them twice.
            Errors = new ErrorInfo[] { };
            Info = error;
        }

        /// <summary>
        /// Set only by the constructors taking an ErrorInfo; all other constructors leave it null.
        /// </summary>
        public ErrorInfo Info;

        /// <exclude />
        public ErrorInfoException( string message, IEnumerable<ErrorInfo> errorinfo )
            : base( message )
        {
            // A null sequence becomes an empty array; otherwise a copy is taken as an array.
            Errors = errorinfo == null ? new ErrorInfo[] { } : errorinfo.ToArray();
        }

        /// <exclude />
        public ErrorInfoException(ErrorInfo info)
            :base(info.Message)
        {
            // Errors stays null on this path, so readers must check for null.
            Info = info;
        }
    }
}
