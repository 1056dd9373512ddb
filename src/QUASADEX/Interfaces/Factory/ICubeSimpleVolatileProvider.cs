/*
 * Extends IProvider and IDisposable with two settable flags, KeepEntries and ShowMethods.
 */
using System;

using Cube.Interface;
using Cube.Interface.Network;



namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface ICubeSimpleVolatileProvider : IProvider, IDisposable
    {
        Boolean KeepEntries { get; set; }

        Boolean ShowMethods { get; set; }
    }
}
