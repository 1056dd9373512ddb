/*
 * Writes a ChangeSet as a namespaced cs element and reads that format back. Its attributes hold
 * time, ID, author and snapshot flag, with one nested e element per Change and an optional c child
 * for that change's content. Reading also accepts an older un-namespaced format with an h root,
 * treated as version 10, in which each element carries a whole path that is expanded into nested
 * directory changes. WriteContext and ReadContext carry the writer or the parent container down
 * the recursion, with the values that children compare against or inherit. A selected repository,
 * if given, picks repository-specific stream content on write and is attached to stream content on
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Exceptions;
using DORLERIA.Extensions;
using DORLERIA.Streams;
using DORLERIA.Interfaces;
using Common;
using Common.Xml;

namespace DORLERIA.Serialization
{
  public class ChangeSetReadParameters
  {
    public object Author;
  }

  [Common.IncludeType(typeof(Common.Xml.XmlAttributeExtensions))]
  public class XmlChangeSetSerializer : IChangeSetSerializer, Common.Xml.IXmlSerializer
  {
    private bool _indent;
    // The file serializer must remember the repositories to which the change-sets belong,
    // because this is the the place where the consumer would know this.
    private object _selectedrepository;

    private class WriteContext
    {
      private readonly ChangeSet _cset;
      public readonly WriteContext Parent;
      public readonly XmlWriter Writer;
      public readonly IChangeContainer Container;

      /// <summary>
      /// Only the root context holds the change set; nested contexts walk up through their parents
      /// to reach it, so every element compares its author against the change set's author.
      /// </summary>
      public ChangeSet Top { get { return Parent == null ? _cset : Parent.Top; } }

      public WriteContext(XmlWriter writer, ChangeSet cset)
      {
        _cset = cset;
        Writer = writer;
        Container = cset;
      }

      public WriteContext(WriteContext parent, Change change)
      {
        Parent = parent;
        Writer = parent.Writer;
        Container = change;
      }
    }

    private class ReadContext
    {
      public readonly int Version;
      public DateTime? ChangeTime;
      public readonly IChangeContainer Parent;
      public readonly object Author;

      /// <summary>
      /// The container's change time is kept so that version 10 elements without a time of their
      /// own can take it.
      /// </summary>
      public ReadContext(DORLERIA.Changes.ChangeSet cs, int version)
      {
        Parent = cs;
        ChangeTime = cs.ChangeTime;
        Version = version;
        Author = cs.Author;
      }

      /// <summary>
      /// Author is carried into nested contexts from the top-level context.
      /// </summary>
      public ReadContext(ReadContext parent, Change change)
      {
        // ChangeTime comes from the new parent change, so deeper version 10 elements fall back to
        // the nearest enclosing change's time.
        Version = parent.Version;
        Author = parent.Author;
        Parent = change;
        ChangeTime = change.ChangeTime;
      }
    }


    public const string DefaultNamespaceURI = "quasadex:dorleria";
    public const string StreamContentKey = DefaultNamespaceURI + ":" + "stream";

    static XmlChangeSetSerializer()
    {
      Content.ContentFactory.Initialize();
    }

    public XmlChangeSetSerializer()
    {
    }

    public XmlChangeSetSerializer(bool indent)
    {
      _indent = indent;
    }

    public XmlChangeSetSerializer(object repository, bool indent)
    {
      _selectedrepository = repository;
      _indent = indent;
    }
    
    public void Write(ChangeSet cset, System.IO.Stream stream)
    {
      // CloseOutput keeps its default, so disposing the writer flushes it but leaves the caller's
      // stream open.
      using (var writer = XmlWriter.Create(stream, new XmlWriterSettings()
      {
        OmitXmlDeclaration = true,
        Indent = _indent
      }))
      {
        Write(cset, writer);
      }
    }

    public void Write(ChangeSet cset, XmlWriter writer)
    {
      writer.WriteStartElement("cs", DefaultNamespaceURI); // changeset

      // A null time or ID is left out rather than written empty. The author goes through
      // ConvertAuthor, which throws for unsupported author types.
      WriteAttribute(writer, "t", cset.ChangeTime);
      WriteAttribute(writer, "id", cset.ID);
      if (cset.Author != null) WriteAttribute(writer, "a", ConvertAuthor(cset.Author));
      if (cset.IsSnapshot)
        WriteAttribute(writer, "q", "snapshot");

      WriteElementCollection(new WriteContext(writer, cset));

      writer.WriteEndElement(); // cs
    }

    public ChangeSet Read(System.IO.Stream stream, ChangeSetReadParameters parameters = null)
    {
      // Seeking is required because the stream is rewound to position 0, whatever its current
      // position.
      if (!stream.CanSeek) throw new ArgumentException("E2982-10: DORLERIA change-set serializer requires a seekable stream.");

      XmlReader reader = null;

      try
      {
        stream.Position = 0;
        reader = System.Xml.XmlReader.Create(stream);
        return Read(reader, parameters);
      }
      catch (Exception x)
      {
        // Every failure, including the serializer's own format exceptions, is rethrown wrapped in
        // one reading error, with the cause as inner exception.
        throw new XmlChangeSetSerializationException("E2320-02: DORLERIA change-set reading error.", x);
      }
      finally
      {
        reader?.Dispose();
      }
    }

    public ChangeSet Read(XmlReader reader, ChangeSetReadParameters parameters = null)
    {
      var cset = new ChangeSet();

      parameters = parameters ?? new ChangeSetReadParameters();

      // Skips the XML declaration, comments and whitespace, so the namespace and name checked
      // below are those of the root element.
      reader.MoveToContent();

      string reqtag = "cs";
      int version = 11;

      // An empty namespace means the old format with root h and version 10. The default namespace
      // means root cs and version 11. Any other namespace is rejected.
      switch (reader.NamespaceURI)
      {
        case "":
          reqtag = "h";
          version = 10;
          break;
        case DefaultNamespaceURI:
          break;
        default:
          throw new XmlChangeSetSerializationException("E2027-01: unsupported change-set format " + reader.NamespaceURI.Quote() + ".");
      }
      if (!(reader.LocalName == reqtag)) throw new
        XmlChangeSetSerializationException("E2027-02: expected change-set element " + reqtag.Quote() + ", found " + reader.LocalName.Quote() + ".");

      // The two formats differ here only in the attribute that carries the ID: cs in version 10,
      // id in version 11.
      if (version == 10)
      {
        cset.ChangeTime = reader.GetAttribute("t").DecodeDetect();
        cset.ID = reader.GetAttribute("cs");
      }
      else
      {
        cset.ChangeTime = reader.GetAttribute("t").DecodeDetect();
        cset.ID = reader.GetAttribute("id");
      }

      // An author given in the parameters overrides the one stored in the file. Only the value
      // snapshot of q is recognized; any other value leaves IsSnapshot unchanged.
      cset.Author = parameters.Author ?? reader.GetAttribute("a");
      switch (reader.GetAttribute("q"))
      {
        case "snapshot":
          cset.IsSnapshot = true;
          break;
      }

      // An empty root has no children and is skipped whole. Otherwise the start tag, the e
      // children and the end tag are consumed in that order.
      if ((reader.IsStartElement())
        && !reader.IsEmptyElement
        )
      {
        ReadContext wc = new ReadContext(cset, version);

        reader.ReadStartElement();

        reader.MoveToContent();

        ReadCollection(reader, cset, wc);

        reader.ReadEndElement();
      }
      else reader.Skip();

      return cset;
    }

    void Common.Xml.IXmlSerializer.Write(object argument, XmlWriter writer)
    {
      ChangeSet cset = argument as ChangeSet;
      if (cset != null)
      {
        Write(cset, writer);
        return;
      }
      throw new ArgumentException("E2027-53: XML serializer expected a change-set.");
    }

    object Common.Xml.IXmlSerializer.Read(XmlReader reader)
    {
      return Read(reader, null);
    }

    private void WriteElementCollection(XmlChangeSetSerializer.WriteContext wc)
    {
      foreach (var change in wc.Container.Elements) WriteElement(wc, change);
    }

    private void WriteElement(WriteContext wc, Change c)
    {
      XmlWriter writer = wc.Writer;

      writer.WriteStartElement("e"); // element

      writer.WriteAttributeString("n", c.Name);
      // The kind is written by its enum name, which ReadElementV11 parses back with Enum.TryParse.
      writer.WriteAttributeString("k", c.R.Kind.ToString());

      WriteAttribute(writer, "i", c.Incarnation);

      WriteAttribute(writer, "t", c.ChangeTime);

      // Write the attribute if it is different from the parent's.
      if (c.R.Author != null && !(c.R.Author == wc.Top.Author))
        WriteAuthor(wc, c.R.Author);

      if (c.Content != null)
      {
        // Content is written before the child elements, although the reader also accepts it after
        // or between them.
        writer.WriteStartElement("c"); // "$content"
        WriteContent(writer, c.Content);
        writer.WriteEndElement();
      }

      var me = new WriteContext(wc, c);
      WriteElementCollection(me);

      writer.WriteEndElement();
    }

    private void WriteAuthor(WriteContext wc, object argument)
    {
      var author = ConvertAuthor(argument);
      if (author != null)
        wc.Writer.WriteAttributeString("a", author);
    }

    private void WriteContent(XmlWriter writer, object argument)
    {
      IStreamContent ch;
      // With a repository selected, repository-specific stream content wins. Otherwise plain
      // stream content is tried, then IXmlSerializable content, and anything else throws.
      if (_selectedrepository != null && argument is IDirectedStreamContent dsc)
      {
        if (dsc.TryGetRepositoryContent(_selectedrepository, out ch))
        {
          WriteStreamContent(writer, ch);
          return;
        }
      }

      IStreamContent sc = argument as IStreamContent;
      if (sc != null)
      {
        WriteStreamContent(writer, sc);
      }
      else
      {
        var xsc = argument as System.Xml.Serialization.IXmlSerializable;
        if (xsc != null)
          xsc.WriteXml(writer);
        else
          throw new ArgumentException("[" + this + "] object [" + argument + "] is not XML serializable.");
      }
    }

    private void WriteStreamContent(XmlWriter writer, IStreamContent sc)
    {
      // The stream element is written in the default namespace so that ReadContent recognizes it
      // through StreamContentKey. An element without sref, from a null OriginalDigest, is rejected
      // by ReadStreamContent.
      writer.WriteStartElement("stream", DefaultNamespaceURI);
      if (sc.OriginalDigest != null)
        writer.WriteAttributeString("sref", DigestEncoding.Encode(sc.OriginalDigest));

      if (sc.FileSize != null)
        writer.WriteAttributeString("size", sc.FileSize.Value.ToString());

      writer.WriteOptionalAttribute("s", sc.Source);

      writer.WriteEndElement();
    }

    private void WriteAttribute(XmlWriter writer, string name, DateTime? value)
    {
      if (value != null)
        writer.WriteAttributeString(name, DateTimeEncoding.EncodeU10(value.Value));
    }

    private void WriteAttribute(XmlWriter writer, string name, string text)
    {
      if (text != null) writer.WriteAttributeString(name, text);
    }

    private void ReadCollection(XmlReader reader, IChangeContainer list, ReadContext wc)
    {
      // Stops at the first non-element node, normally the parent's end tag; any element other than
      // e throws.
      while (reader.NodeType == XmlNodeType.Element)
      {
        switch (reader.LocalName)
        {
          case "e":
            ReadElement(reader, wc);
            break;
          default:
            throw new XmlChangeSetSerializationException("Unexpected element " + reader.LocalName.Quote() + ".");
        }
        reader.MoveToContent();
      }
    }

    private void ReadElement(XmlReader reader, ReadContext rc)
    {
      bool isparentwithcontent;
      bool nocontent = false;

      // Taken before the change is created. An empty e element has no children and is simply
      // skipped afterwards.
      isparentwithcontent = reader.IsStartElement() && !reader.IsEmptyElement;
      Change c;

      if (rc.Version == 10)
      {
        c = ReadElementV10(reader, rc);
      }
      else
      {
        c = ReadElementV11(reader, rc);
      }

      if (isparentwithcontent)
      {
        reader.ReadStartElement("e");

        reader.MoveToContent();

        // Children of a version 10 element attach under the last change of its expanded path,
        // which is the change ReadElementV10 returns.
        var wc = new ReadContext(rc, c);

        while (reader.NodeType == XmlNodeType.Element)
        {
          switch (reader.LocalName)
          {
            case "c":
              {
                // The flag is set once a c child has been read, so a second c throws; c and e
                // children may otherwise appear in any order.
                if (nocontent) throw new XmlChangeSetSerializationException("Multiple content elements are not allowed.");
                c = c.WithContent(ReadContent(reader));
                nocontent = true;
              }
              break;
            default:
              ReadElement(reader, wc);
              break;
          }

          reader.MoveToContent();
        }

        reader.ReadEndElement();
      }
      else reader.Skip();
    }

    private Change ReadElementV11(XmlReader reader, ReadContext rc)
    {
      Change c;
      var n = reader.GetAttribute("n");
      // A missing a falls back to the change set's author, because ReadContext copies only the
      // top-level author downward. This matches the writer, which omits an author equal to the
      // change set's.
      var a = reader.GetAttribute("a") ?? rc.Author;
      Template k;

      var t = reader.GetAttribute("t").DecodeDetect();
      var i = reader.GetAttribute("i").DecodeDetect();
      // An unknown or missing kind leaves k at the enum's zero value instead of failing.
      Enum.TryParse(reader.GetAttribute("k"), out k);

      var r = new ChangeRadical(k, i, t, null, a, 0L);
      c = new Change(n, r );

      // The change is added to its parent at once, before its content and children are read.
      rc.Parent.AddElement(c);
      return c;
    }

    private Change ReadElementV10(XmlReader reader, ReadContext wc)
    {
      var name = reader.GetAttribute("rn");

      Common.PathElements rn = Common.PathBuilder.Parse(name);
      int deriv = rn.Count;
      if (deriv == 0) throw new Exception("invalid v10 changeset.");

      var tlist = ConvertTimesV10(reader.GetAttribute("t"), deriv);
      var ilist = ConvertTimesV10(reader.GetAttribute("i"), deriv);

      // Maps the old kind names to their current Template members before parsing.
      string kstr = reader.GetAttribute("k");
      if (kstr == "set") kstr = "attribute";
      if (kstr == "unset") kstr = "delete";
      if (kstr == "contact") kstr  = "directory";
      Enum.TryParse(kstr, out Template k);

      Change current = null;
      // Each name in the path becomes one nested change. All but the last are directories and the
      // last gets the element's kind. The context moves down at each step, so the next change is
      // added inside the previous one.
      for (int i = 0; i != deriv; ++i)
      {
        var r = new ChangeRadical(i + 1 == deriv ? k: Template.directory).WithChangeTime(tlist[i]).WithIncarnation(ilist[i]);

        // With three names and t "T1;T2" the times are null, T1 and T2. The first change then
        // takes the enclosing context's time, and the others keep their own.
        if (r.ChangeTime == null) r = r.WithChangeTime(wc.ChangeTime);

        current = new Change(rn[i], r);
        wc.Parent.AddElement(current);
        wc = new ReadContext(wc, current);
      }
      return current;
    }

    private DateTime?[] ConvertTimesV10(string slist, int n)
    {
      var datelist = new DateTime?[n];
      var strlist = slist.Split(';');
      int nx = n;
      // Fills slots from the end, aligning the list with the last path names. For three names
      // "A;B" yields [null, A, B], and more entries than names throws.
      foreach (var deriv in strlist.Reverse())
      {
        nx -= 1;
        if (nx < 0)
          throw new Exception("bad changeset v10 format.");
       
        datelist[nx] = deriv.DecodeDetect();
      }
      return datelist;
    }

    private object ReadContent(XmlReader reader)
    {
      reader.ReadStartElement("c");
      reader.MoveToContent();

      // The c element must hold exactly one content element, keyed as namespace plus local name in
      // the same way ContentFactory keys its types.
      string key = reader.NamespaceURI + ":" + reader.LocalName;

      object result;

      if (StreamContentKey.Equals(key))
        result = ReadStreamContent(reader);
      else result = DORLERIA.Content.ContentFactory.Load(reader);

      reader.MoveToContent();
      reader.ReadEndElement();

      return result;
    }

    private object ReadStreamContent(XmlReader reader)
    {
      IStreamContent sc;
      var sref = DigestEncoding.Decode(reader.GetAttribute("sref"));
      if (sref == null)
        throw new XmlChangeSetSerializationException("E2135-23: DORLERIA metadata XML stream-content is missing digest field.");
      var stor = reader.GetAttribute("s");
      var sn = reader.GetAttribute("tm");
      // When the space-separated tm modes include ec0 or f, the source is rebuilt from those flags
      // plus the Base32 text of the m0 and tref digests, in that order. An explicit s attribute
      // alongside them throws.
      if (sn != null)
      {
        var modes = sn.Split(' ');
        bool ec0 = modes.Contains("ec0");
        bool vdir = modes.Contains("f");
        var td = DigestEncoding.Decode(reader.GetAttribute("tref"));
        var m0 = DigestEncoding.Decode(reader.GetAttribute("m0"));
        if (ec0 || vdir)
        {
          if (stor != null) throw new Exception("ambigous arguments to stream content.");
          var remainder = new List<string>();
          if (ec0) remainder.Add("ec0");
          if (vdir) remainder.Add("f");
          if (m0 != null) remainder.Add(m0.ToBase32());
          if (td != null) remainder.Add(td.ToBase32());
          stor = remainder.ToSeparatorList(" ");
        }
      }

      long fsize;
      // A missing or unparsable size becomes null instead of failing the read.
      var size = long.TryParse(reader.GetAttribute("size"), out fsize) ? (long?)fsize : default;
      reader.Skip();
      sc = new DORLERIA.Content.Streams.StaticStreamContent(
        sref, size, stor);
      // If the serializer that loads the XML file is bound to a particular repository,
      // then the XML serializer needs to attach the repository specific identity to the
      // stream content of the loaded Changeset.
      if (_selectedrepository != null)
        sc = sc.WithRepository(_selectedrepository);

      return sc;
    }
    
    /// <summary>
    /// Maps an author to its written form: null stays null, a string is kept, an IChangeSetAuthor
    /// gives its Name, and any other type throws.
    /// </summary>
    public static string ConvertAuthor(object argument)
    {
      if (argument == null) return null;
      if (argument is string s) return s;
      if (argument is Interfaces.IChangeSetAuthor iab) return iab.Name;
      throw new ArgumentException("E2027-04: XML serializer did not support [Author] argument [" + argument + "].");
    }

  }

}
