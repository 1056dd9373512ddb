using System.IO;
using System.Text;
using DORLERIA.Serialization;

namespace DORLERIA.Changes
{
  public static class ChangeSetXmlExtensions
  {
    /// <summary>
    /// The change set in its XML form, indented, for traces and printing.
    /// </summary>
    public static string ToXml(this ChangeSet cset)
    {
      using (var stream = new MemoryStream())
      {
        new XmlChangeSetSerializer(true).Write(cset, stream);
        return Encoding.UTF8.GetString(stream.ToArray());
      }
    }
  }
}
