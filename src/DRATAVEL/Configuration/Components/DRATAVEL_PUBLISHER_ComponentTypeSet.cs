/*
 * Keeps a private static array whose single entry is the AONCUBEPublisherService type.
 */
using System;
using DRATAVEL.Publisher;

namespace DRATAVEL.Configuration.Components
   {
   internal class DRATAVEL_PUBLISHER_ComponentTypeSet
      {
      private static readonly Type[] _types = new[]{typeof(AONCUBEPublisherService)};
      }
   }
