/*
 * Registers the accessor factory and service name helper as the component types this configuration
 * exposes.
 */
using Common;
using BRIVOTEC.MIF;
using System;
using System.Collections.Generic;

namespace BRIVOTEC.Configuration
{
    class BRIVOTEC_MifAccessor_ComponentTypeSet : ITypeSet
    {
        static readonly Type[] _types = new Type[]
        {
            typeof(CubeMifAccessorFactory),
            typeof(CubeMifConverter)
        };

        public IEnumerable<Type> GetTypes() => _types; 
    }

}
