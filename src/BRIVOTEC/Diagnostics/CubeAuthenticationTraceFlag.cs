using Common;

namespace BRIVOTEC.Diagnostics
{
    /// <summary>
    /// 
    /// <para>Represents the authentication trace flags.<br/></para>
    /// </summary>
    public class CubeAuthenticationTraceFlag
  {
      /// <summary>
      /// 
      /// <para>Instantiates a new instance of this type.<br/></para>
      /// </summary>
      public CubeAuthenticationTraceFlag()
      {
        
      }
  }

    /// <summary>
    /// 
    /// <para>Represents the verbose trace flag.<br/></para>
    /// </summary>
    public class CubeAuthenticationVerboseTraceFlag : CubeAuthenticationTraceFlag
    {
      /// <summary>
      /// 
      /// <para>Instantiates a new instance of this type.<br/></para>
      /// </summary>
      public CubeAuthenticationVerboseTraceFlag()
      {
        
      }
    }
}
