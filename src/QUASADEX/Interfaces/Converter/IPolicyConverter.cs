/*
 * Declares extracting policy keys from an argument within an IExecutionContext, returned as raw
 * byte arrays.
 */
using System;
using System.Collections.Generic;


using QUASADEX.Commands.Security;
using QUASADEX.Trust;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IPolicyConverter
    {
        IEnumerable<byte[]> ExtractPolicyKeys(QUASADEX.IExecutionContext ec, object argument);
    }
}
