/*
 * Lists CommunicationTypeSet in a private, static, read-only array that is filled once when the
 * type is initialized.
 */
namespace Communication.Configuration.Components
{
  using System;

  /// <summary>
  /// Generic component configuration.
  /// </summary>
  public class COMMUNICATION_ComponentTypeSet
  {
    private static readonly Type[] _types = new Type[]          
    {
      typeof(Communication.CommunicationTypeSet)
    };
  }
}
