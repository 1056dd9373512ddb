/*
 * Declares converting an argument to a Common.ITypeSet and converting that set to a
 * TypeSetSpecifier.
 */
using System;
using QUASADEX.Commands.Install;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface ITypeSetConverter
    {
        Common.ITypeSet ConvertToTypeSet(object argument);

        TypeSetSpecifier ConvertToTypeSetSpecifier(Common.ITypeSet typeset);
    }
}
