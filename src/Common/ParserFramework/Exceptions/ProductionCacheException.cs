/*
 * Plain exception with a message; it derives from Exception, not ParserException.
 */
using System;

namespace Common.ParserFramework.Exceptions
{
    public class ProductionCacheException : Exception
    {
        public ProductionCacheException(string message) : base(message)
        {
        }
    }
}
