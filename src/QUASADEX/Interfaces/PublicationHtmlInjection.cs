/*
 * Pairs a fragment selector with the HTML content to inject.
 */
namespace QUASADEX.Interfaces
{
  public class PublicationHtmlInjection
  {
    public string FragmentSelector;
    public string HtmlContent;
  }
}
