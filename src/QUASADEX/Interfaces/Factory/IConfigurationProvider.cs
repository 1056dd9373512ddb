/*
 * Extends IServiceProvider with a controller type set looked up by platform object and the basic
 * command type set.
 */
using System;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IConfigurationProvider : IServiceProvider
    {
        Object GetControllerTypeSet(Object platform);

        Common.ITypeSet GetBasicCommandTypeSet();
    }
}
