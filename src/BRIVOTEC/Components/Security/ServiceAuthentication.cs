using Common;

using BRIVOTEC.Network;

namespace BRIVOTEC.Components.Security
{
    /// <summary>
    /// 
    /// <para>Represents the authentication service.<br/></para>
    /// </summary>
    public class ServiceAuthentication : AuthenticationManager
    {
      /// <summary>
      /// 
      /// <para>Instantiates a new instance of this type.<br/></para>
      /// </summary>
      public ServiceAuthentication()
      {

      }
    }
}
