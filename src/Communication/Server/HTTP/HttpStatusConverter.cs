/*
 * Maps an exception to an HTTP status by walking it and its inner exceptions until one yields a
 * status other than 500.
 */
using System;
using Communication.Exceptions;
using Communication.Interfaces;

namespace Communication.Server.HTTP
{
    public static class HttpStatusConverter
    {
        public static int GetExceptionHttpStatus(Exception error)
        {
            int status = 500;
            // A wrapper with an inner UriNotMappedException gives 404 on the second pass, while a
            // null error or a chain with no recognized exception gives 500. A status of 500 from
            // IHttpExceptionStatus also keeps the walk going.
            while ((500 == status)&&(null != error))
            {
                IHttpExceptionStatus hes = error as IHttpExceptionStatus;
                if (null != hes)
                    status = hes.Status;
                else if (error is ServerBusyException)
                    status = 503;
                else if (error is UriNotMappedException)
                    status = 404;
                else if ((error is System.IO.FileNotFoundException)||(error is System.IO.DirectoryNotFoundException))
                    status = 404;
                error = error.InnerException;
            }
            return status; 
        }
    }
}
