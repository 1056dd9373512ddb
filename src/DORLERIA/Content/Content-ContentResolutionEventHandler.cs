/*
 * Callback signature for content resolution events carrying ContentResolutionEventArgs.
 */
namespace DORLERIA.Content {
  public delegate void ContentResolutionEventHandler(object sender, ContentResolutionEventArgs e);
  }
