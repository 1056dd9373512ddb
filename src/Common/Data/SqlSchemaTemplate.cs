/*
 * Collects schema objects and XML upgrade documents for a subclass, either added directly or read
 * from assembly resources. SqlSchemaInstaller reads Objects, Documents, ApplicationName and
 * Version, and UpdateScriptInquiry searches Documents for upgrade scripts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Common.Data
{
  public abstract class SqlSchemaTemplate
  {
    /// <summary>
    /// Both lists keep insertion order, which is the order the installer follows within each object
    /// category.
    /// </summary>
    private List<SqlSchemaObject> _objects = new List<SqlSchemaObject>();
    private List<XmlDocument> _documents = new List<XmlDocument>();

    public string ApplicationName { get; protected set; }
    public string Version { get; protected set; }
    public string OwnerName { get; protected set; }

    public IEnumerable<SqlSchemaObject> Objects { get { return _objects; } }
    public IEnumerable<XmlDocument> Documents { get { return _documents; } }
    public SqlSchemaTemplate()
    {
    }


    protected void AddObject(SqlSchemaObject sobject)
    {
      _objects.Add(sobject);
    }

    /// <summary>
    /// A name with no extension gets ".sql" appended; the lower-cased extension picks the handler:
    /// .sql is parsed into a schema object, .xml is loaded as an upgrade document, and anything
    /// else is logged and skipped. E.g. "orders" reads "orders.sql", while "Upgrade.XML" is treated
    /// as XML under its own name.
    /// </summary>
    protected void AddResourceFiles(Assembly source, params string[] files)
    {
      var sor = new SqlSchemaObjectReader();
      foreach (string fn in files)
      {
        string ext = Path.GetExtension(fn).ToLower();
        string rfn;
        if (string.IsNullOrEmpty(ext))
        {
          ext = ".sql";
          rfn = fn + ext;
        }
        else
        {
          rfn = fn;
        }

        try
        {
          using (var strm = source.GetResourceStream(rfn))
          {
            switch (ext)
            {
              case ".sql":
                AddObject(sor.Read(strm));
                break;

              case ".xml":
                AddDocument(strm);
                break;

              default:
                Log.Warning("W5135-03: SQL schema resource {0} was not used.", rfn.Quote());
                break;
            }
          }
        }
        catch (Exception error)
        {
          // A failure on one file is rethrown wrapped with its name; objects and documents added
          // from earlier files remain.
          throw new SqlSchemaException("E2283-14: SQL schema file " + rfn.Quote() + " installation error.", error);
        }
      }
    }

    /// <summary>
    /// Call Load to load object from stream
    /// </summary>
    /// <param name="stream"></param>
    private void AddDocument(Stream stream)
    {
      var doc = new XmlDocument();
      // With no resolver, external entities and DTD references are not fetched while the document
      // loads.
      doc.XmlResolver = null;
      doc.Load(stream);
      _documents.Add(doc);
    }

  }
}
