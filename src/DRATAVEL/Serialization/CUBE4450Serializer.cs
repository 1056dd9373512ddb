/*
 * Serializer bound to one tag map, built lazily from DRATAVEL_InterfaceTypeSet and shared by all
 * instances through a static Lazy. Initialize forces that map to be built before the first
 * serialization needs it.
 */
using System;
using Common;
using DRATAVEL.Configuration;
using Serialization.S4450;

namespace DRATAVEL.Serialization
{
    public class CUBE4450Serializer : S4450SerializerBase, ICUBEBinarySerializer
    {
        private static Lazy<SerializationTagMap> _map = new Lazy<SerializationTagMap>( () => new SerializationTagMap( new DRATAVEL_InterfaceTypeSet() ) );


        public static readonly CUBE4450Serializer Instance = new CUBE4450Serializer();


        public override SerializationTagMap Map
        {
            get
            {
                return _map.Value;
            }
        }


        public static void Initialize()
        {
            _ = new CUBE4450Serializer().Map;
        }
    }
}
