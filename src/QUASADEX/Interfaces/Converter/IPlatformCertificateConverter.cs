using System;


using Security;
using Security.Protection;

using QUASADEX.Commands.Security;
using QUASADEX.Commands.Platform;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts arguments into platform certificates; Qualify decides which candidates a conversion
    /// or search keeps.
    /// </summary>
    [Common.ObjectFactoryAttribute]
    public interface IPlatformCertificateConverter
    {
        // Provides aa certificate qualifier but is also used by search operations to filter returned values.
        Func<object, bool> Qualify { get; set; } 

        /// <summary>
        /// Returns object because the result may be a single certificate or a collection.
        /// </summary>
        object Convert(QUASADEX.IExecutionContext ec, object argument);
    }
}
