/*
 * Declares turning an argument into a System.IO.Stream or an IStreamContent within an
 * IExecutionContext. ConvertToStream takes a suppressdisposal flag that defaults to false.
 */
using System;
using System.IO;

using DORLERIA;
using DORLERIA.Security;

using Common;
using Common.Collections;

using QUASADEX.Commands;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Content.Specifiers;

using Security;
using Security.Protection;


namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IStreamConverter
    {
        Stream ConvertToStream(IExecutionContext ec, object argument, bool suppressdisposal = false);

        IStreamContent ConvertToStreamContent(IExecutionContext ec, object argument);
    }
}
