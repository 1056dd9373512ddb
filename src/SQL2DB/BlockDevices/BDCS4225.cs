using System;
using System.IO.Compression;

namespace SQL2DB.BlockDevices {
   using Diagnostics;


   /// <summary>
   /// Block-level compressed file implementation for container operation.
   /// </summary>
   /// <threadsafey static="true" instance="false"/>
   internal class BDCS4225 : BlockDeviceContainer {

      // ctor
      public BDCS4225(String physicalpath)
         :base(physicalpath) {
      }


   }

}
