/*
 * Converts access-control data between XML and records in both directions. Encode writes one
 * <result> element per record under an <AccessControl> root and returns the written bytes.
 * AccessControlParser collects sources through chained WithSource calls and parses them all on the
 * first read of Records. The Lazy caches that outcome, so sources added afterwards are ignored and
 * a parse failure is rethrown on every later read. Each source, raw XML bytes or an XmlDocument,
 * yields grant, revoke or inquire records from the root's child elements.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;
using Common.Xml;
using DRATAVEL.Data;

namespace DRATAVEL.Converters
{
    internal class AccessControlFormatter
    {

        /// <summary>
        /// A null UserName drops the name attribute and PermissionLevel.None drops the permission
        /// attribute, so a record with both gives an empty &lt;result/&gt;.
        /// </summary>
        public static byte[] Encode(IEnumerable<AccessControlResult> result)
        {
            var dom = new XmlDocument();
            dom.PreserveWhitespace = true;
            var root = dom.CreateElement("AccessControl");
            dom.AppendChild(root);

            XmlElement res;

            foreach (var record in result)
            {
                res = dom.CreateElement("result");
                if (record.UserName != null) res.SetAttribute("name", record.UserName);
                if (record.Permission != PermissionLevel.None) res.SetAttribute("permission", record.Permission.ToString());
                root.AppendChild(res);
            }

            using var ms = new MemoryStream();

            // Disposing the writer at the end of this block flushes it into the stream; reading ms
            // before that could return incomplete output.
            using (var writer = XmlWriter.Create(ms, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                dom.WriteTo(writer);
            }
            
            return ms.ToArray();
        }
    }

    /// <summary> Converter for parsing CUBE permissions. </summary>
    /// 
    internal class AccessControlParser
    {
        private readonly Lazy<AccessControlRecord[]> _records;
        private readonly List<object> _sources;

        public AccessControlRecord[] Records => _records.Value;

        public AccessControlParser()
        {
            _sources = new List<object>();
            _records = new Lazy<AccessControlRecord[]>(() => ValidateRecords().ToArray());
        }

        public AccessControlParser WithSource(object source)
        {
            _sources.Add(source);
            return this;
        }

        private IEnumerable<AccessControlRecord> ValidateRecords()
        {
            var result = new List<AccessControlRecord>();

            try
            {
                foreach (var source in _sources)
                {
                    object src = source;

                    while (src is byte[] content) src = LoadXmlContent(content);

                    if (src is XmlDocument dom) result.AddRange(LoadXmlDocument(dom));
                    else throw new NotSupportedException($"E4937-08: access control source [{source}] was not supported.");
                }
            }
            catch (Exception e)
            {
                // AddRange enumerates the lazy iterator inside the try, so unknown elements, bad
                // enum words and load errors all surface here, wrapped with the cause as inner
                // exception.
                throw new ArgumentException("E4937-12: CUBE permission access-control parsing error.", e);
            }

            return result;
        }

        private XmlDocument LoadXmlContent(byte[] content)
        {
            XmlDocument dom;

            try
            {
                using var stream = new MemoryStream(content);
                dom = new XmlDocument();
                dom.PreserveWhitespace = true;
                dom.Load(stream);
            }
            catch (Exception e)
            {
                throw new Exceptions.CubeServerException("E4938-05: CUBE access-control parsing error: " + e.Message, e);
            }

            return dom;
        }

        private IEnumerable<AccessControlRecord> LoadXmlDocument(XmlDocument dom)
        {
            foreach (var element in dom.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                var name = element.ReadAttributeString("name");
                // Privileges come from the access attribute and the element text together;
                // access="A" with text "B" gives "A B", two words and so two privilege records.
                var arguments = element.GetAttribute("access") + " " + element.InnerText;
                var quota = element.ReadAttributeLong("quota", true);

                // Both lists are parsed for every element, so an unknown privilege word fails the
                // whole parse even on an inquire, where privileges are not used.
                var acl = ParseEnumValueList<AccessPrivilege>(arguments);
                var per = ParseEnumValueList<PermissionLevel>(element.GetAttribute("permissions"));

                // Element names match case-insensitively, so <Grant> and <grant> act the same.
                string command = element.LocalName.ToLower();

                bool isRevoke, isData;

                switch (command)
                {
                    case "grant":

                        isRevoke = false;
                        isData = true;

                        break;

                    case "revoke":

                        isRevoke = true;
                        isData = true;

                        break;

                    case "inquire":

                        isData = false;
                        isRevoke = false;

                        yield return new AccessControlRecord { IsQuery = true, UserName = name };
                        break;

                    default: throw new ArgumentException("E4937-10: access-control element " + element.LocalName.Quote() + " was not supported.");
                }

                if (isData)
                {
                    foreach (var p in acl)
                    {
                        yield return new AccessControlRecord
                        {
                            IsRevoke = isRevoke,
                            UserName = name,
                            InitialQuota = quota,
                            Privilege = p
                        };
                    }
                }

                // This loop runs for every command, so an inquire that carries a permissions
                // attribute also yields non-revoke permission records after its query record.
                foreach (var p in per)
                {
                    yield return new AccessControlRecord
                    {
                        IsRevoke = isRevoke,
                        UserName = name,
                        InitialQuota = quota,
                        Permission = p
                    };
                }
            }
        }

        private AccessPrivilege[] ParsePrivileges(string pvlist)
        {
            return System.Text.RegularExpressions.Regex.Matches(pvlist, @"\w+").Cast<System.Text.RegularExpressions.Match>().Select(m => (AccessPrivilege)Enum.Parse(typeof(AccessPrivilege), m.Value, true)).ToArray();
        }

        /// <summary>
        /// Matches each run of word characters and parses it case-insensitively as a T member name
        /// or number; null or empty input gives an empty array, and an unknown word throws from
        /// Enum.Parse.
        /// </summary>
        private T[] ParseEnumValueList<T>(string argument)
        {
            var values = System.Text.RegularExpressions.Regex.Matches(argument ?? "", @"\w+")
                      .Cast<System.Text.RegularExpressions.Match>()
                      .Select(m => (T)Enum.Parse(typeof(T), m.Value, true));

            return values.ToArray();
        }
    }
}
