/*
 * Event data in which Content and Decorator are fixed at construction, while a handler may set
 * Handled, false by default, and Replacement, null by default.
 */
namespace QUASADEX.Interfaces
{
  using Commands;

  public class ResultWriterContentEventArgs
  {
    public readonly ContentSpecifier Content;
    public readonly IHtmlContentDecorator Decorator;
    public bool Handled;
    public dynamic Replacement;

    public ResultWriterContentEventArgs(ContentSpecifier content, IHtmlContentDecorator decorator)
    {
      Content = content;
      Decorator = decorator;
    }
  }
}
