using Common;

using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;

namespace BRIVOTEC.Components.Security
{
    /// <summary>
    /// 
    /// <para>Represents the authentication service of the client.<br/></para>
    /// </summary>
    public class ClientAuthentication : AuthenticationManager
    {
      /// <summary>
      /// 
      /// <para>Instantiates a new instance of this type.<br/></para>
      /// </summary>
      public ClientAuthentication()
      {

      }
    }
}
