/*
 * Looks up upgrade SQL in a template's XML documents by object name and version pair, returning
 * the matching element texts joined together, or null.
 */
using System.Linq;
using System.Xml;

namespace Common.Data.Installer
{
  static class UpdateScriptInquiry
  {
    public static string TryGetUpdateScript(SqlSchemaTemplate template, string name, string currentversion, string upgradeversion)
    {
      string xpath = $"*[@Name={name.Quote()} and @PreviousVersion={currentversion.Quote()} and @NewVersion={upgradeversion.Quote()}]";
      var xresults =
        from d in template.Documents
        let e = d.DocumentElement
        from r in e.SelectNodes(xpath).OfType<XmlElement>()
        select r.InnerText;

      var xlist = xresults.ToList();
      // Null, not an empty string, means no script; several matches are joined in document order
      // with a separator comment line.
      return xlist.Any() ? xlist.ToSeparatorList("\n-- element separator\n") : null;
    }
  }
}
