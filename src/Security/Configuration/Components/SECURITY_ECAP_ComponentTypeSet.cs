using Security;
using Security.Configuration;
using Security.Configuration.Components;
using Security.ECAP;
using System;

namespace Security.Configuration.Components
{
   /// <summary>
   ///  Encapsulates the set of security component types implemented by <b>security.ecap</b> package.
   /// </summary>

   internal class SECURITY_ECAP_ComponentTypeSet
   {
      /// <summary>
      ///  Initializes the static collection of protocol definitions implemented by this
      ///  protection package.
      /// </summary>

      static readonly Type[] _types = 
      {
	 typeof (ECAProtocolFactory) 
      };
   }
}
