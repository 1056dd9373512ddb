using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// <para>Thrown when a required mail configuration value is not specified or specified incorrectly.</para>
    /// </summary>
    public class MailConfigurationException : Exception, IGeneralException
    {
        /// <exclude />
        public MailConfigurationException( string message ) : 
            base( message )
        {
        }

        /// <exclude />
        public MailConfigurationException( string message, Exception inner ) :
            base( message, inner )
        {
        }
    }
}
