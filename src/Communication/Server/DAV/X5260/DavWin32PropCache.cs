using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;

namespace Communication.Server.DAV.X5260
{
    /// <summary>
    /// Maintain cache of Win32 properties on DAV objects.
    /// </summary>
    /// <remarks>
    /// 
    /// The cache is required because of these problems:
    /// 
    /// P00.  There is no way for SFTP to save DAV properties when creating DAV objects.
    /// P01.  If Apache stores DAV properties, they are incomplete, they do not cover partials or dates.
    /// P02.  If the server stores DAV properties, there is no way to remove properties when deleting objects.
    /// 
    /// https://learn.microsoft.com/en-us/windows/win32/fileio/file-times
    /// File Times
    /// File times are measured in 100-nanosecond intervals and are expressed in the signed 64-bit integer FILETIME structure. 
    /// FILETIME is a structure containing two 32-bit values, dwLowDateTime and dwHighDateTime, which combined form a 64-bit value.
    /// </remarks>
    public class DavWin32PropCache
    {
        /// <summary>
        /// Records the request's properties on the path and each ancestor; ancestors are flagged as
        /// directories. E.g. ["a","b"] updates "/a/b" as a file, then "/a" as a directory.
        /// </summary>
        public void Capture(string[] path, DAVXmlDocument document)
        {
            int n = path.Length;
            DavWin32Props properties = ParseRequest(document);
            // z counts down so the full path is captured first.
            for (int z = n; z > 0; z--)
            {
                var partial = path.Take(z).ToArray();
                GetEntry(partial).CaptureRequest(properties, z < n);
            }
        }

        /// <summary>
        /// For each available path in the document, see if there is an item in the
        /// cache.  If so, merge properties from the document in with the merged
        /// properties from the cache, and build a replacement property prop to be
        /// merged into the document.
        /// </summary>
        public void Populate(DAVXmlDocument response)
        {
            // Locks the dictionary for the whole walk, since GetEntry adds entries from other
            // threads under the same lock.
            lock (_entries)
            {
                foreach (XmlElement hrefNode in response.SelectNodes("/D:multistatus/D:response/D:href", response.NM))
                {
                    string path = hrefNode.InnerText;
                    // The href text must equal the key produced by ToRootedPath exactly; any
                    // encoding difference misses the cache.
                    if (_entries.TryGetValue(path, out Entry entry))
                    {
                        // propnode will contain DAV:Win32... namespaced elements.
                        XmlElement propnode = hrefNode.SelectSingleNode("../D:propstat/D:prop", response.NM) as XmlElement;
                        if(propnode != null)
                        {
                            entry.PopulateResponse(propnode);
                        }
                    }
                }
            }
        }

        #region Fields

        readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        #endregion

        #region Support

        /// <summary>
        /// Per Apache: "Only "" is considered by the XML Schema specification to be a valid isomorphic dateTime value."
        /// </summary>
        private static DateTime? TryParseWin32TimeInput(string argument)
        {
            // Unparseable input yields null, which later leaves the cached time unchanged. Times
            // without zone are taken as UTC.
            if (DateTime.TryParse(argument.Trim(), System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                out var result))
            {
                return result;
            }
            else return null;
        }

        private static uint? TryParseFileAttributes(string innerText)
        {
            // Attributes arrive as hex, e.g. "00000020" is 0x20; a malformed value gives null.
            if(uint.TryParse(innerText, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var result))
            {
                return result;
            }
            else return null;
        }

        private DavWin32Props ParseRequest(DAVXmlDocument document)
        {
            var result = new DavWin32Props();
            // Only Z-namespace properties under set are read; remove is ignored.
            foreach (var propnode in document.SelectNodes("/D:propertyupdate/D:set/D:prop/Z:*", document.NM).OfType<XmlElement>())
            {
                switch (propnode.LocalName)
                {
                    case (nameof(DavWin32Props.Win32CreationTime)):
                        result.Win32CreationTime = TryParseWin32TimeInput(propnode.InnerText);
                        break;
                    case (nameof(DavWin32Props.Win32LastAccessTime)):
                        result.Win32LastAccessTime = TryParseWin32TimeInput(propnode.InnerText);
                        break;
                    case (nameof(DavWin32Props.Win32LastModifiedTime)):
                        result.Win32LastModifiedTime = TryParseWin32TimeInput(propnode.InnerText);
                        break;
                    case (nameof(DavWin32Props.Win32FileAttributes)):
                        result.Win32FileAttributes = TryParseFileAttributes(propnode.InnerText);
                        break;
                }
            }

            // submitted Win32 properties can be inconsistent in terms of date ordering.
            if(result.Win32LastAccessTime > result.Win32LastModifiedTime)
            {
                result.Win32LastAccessTime = result.Win32LastModifiedTime;
            }

            return result;
        }

        private Entry GetEntry(string[] path)
        {
            Entry entry;
            string key = path.ToRootedPath();
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out entry))
                {
                    entry = new Entry(key);
                    _entries.Add(key, entry);
                }
            }
            return entry;
        }

        #endregion

        #region Nested Entry

        /// <summary>
        /// Web-DAV Win32 properties added and maintained by writes via the API.
        /// </summary>
        private class Entry
        {
            #region ctor

            public Entry(string key)
            {
                this.Path = key;
            }

            #endregion

            #region Fields

            private string Path { get; set; }

            public DavWin32Props Properties { get; } = new DavWin32Props();

            #endregion

            #region Support

            /// <summary>
            /// Merge the requested update to the cached DAV properties. 
            /// </summary>
            public void CaptureRequest(DavWin32Props props, bool directory)
            {
                // Creation keeps the earliest value seen; modified and access keep the latest.
                this.SelectTimestamp(ref Properties.Win32CreationTime, props.Win32CreationTime, false);
                this.SelectTimestamp(ref Properties.Win32LastModifiedTime, props.Win32LastModifiedTime, true);
                this.SelectTimestamp(ref Properties.Win32LastAccessTime, props.Win32LastAccessTime, true);

                if(!directory)
                {
                    // A file keeps its earlier attributes when the request supplies none.
                    Properties.Win32FileAttributes = props.Win32FileAttributes ?? Properties.Win32FileAttributes;
                }
                else
                {
                    // Ancestors are always marked with 0x10, replacing any attributes sent for
                    // them.
                    Properties.Win32FileAttributes = 0x10;   
                }

                Log.Create(LogSeverity.Notice)
                    .WithHeader($"R5260-19: DAV object {Path.Quote()} properties updated:")
                    .WithFormattedData(Properties)
                    .Submit();
            }

            private void SelectTimestamp(ref DateTime? existing, DateTime? given, bool takelater)
            {
                // Null given never clears an existing value.
                if(existing != null)
                {
                    if(given != null)
                    {
                        if(takelater)
                        {
                            existing = existing < given ? given : existing;
                        }
                        else
                        {
                            existing = existing < given ? existing : given;
                        }
                    }
                }
                else
                {
                    existing = given;
                }
            }

            /// <summary>
            /// Populate DAV:propstat/D:prop with supplemental DAV:Win32 properties that the DAVManager does not report.
            /// Also update any timestamp values based on the standard properties - these are more accurate because they 
            /// factor in partial writes during the SFTP upload process.
            /// </summary>
            public void PopulateResponse(XmlElement prop)
            {
                foreach (XmlElement element in prop.ChildNodes.OfType<XmlElement>())
                {
                    switch (element.NamespaceURI)
                    {
                        case (DAVXmlDocument.DavNamespaceURI):
                            switch (element.LocalName)
                            {
                                case ("creationdate"):
                                    // DateTime.Parse throws on an unparseable creationdate,
                                    // aborting the whole response population.
                                    var creationdate = DateTime.Parse(element.InnerText.Trim(), null,
                                        System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
                                    if (Properties.Win32CreationTime is DateTime creation)
                                    {
                                        // The server's earlier creation date wins and is saved
                                        // back to the cache.
                                        if (creationdate < creation) Properties.Win32CreationTime = creation = creationdate;
                                        // Entries without 0x10 get RFC 1123 format; directories
                                        // and entries without attributes get ISO 8601.
                                        if (Properties.Win32FileAttributes is uint fa && (fa & 0x10) == 0)
                                        {
                                            element.InnerText = creation.ToString("r");
                                        }
                                        else
                                        {
                                            element.InnerText = creation.ToString("yyyy-MM-ddTHH:mm:ssZ");
                                        }
                                    }
                                    break;

                                case ("getlastmodified"):
                                    if (Properties.Win32LastModifiedTime is DateTime lastmodified)
                                    {
                                        element.InnerText = lastmodified.ToString("r");
                                    }
                                    break;

                                default:
                                    break;
                            }
                            break;

                        default:
                            break;
                    }
                }

                // Z elements are appended after existing children, even if the same names are
                // already there.
                AddAttributeWin32Time(prop, "Win32CreationTime", Properties.Win32CreationTime);
                AddAttributeWin32Time(prop, "Win32LastAccessTime", Properties.Win32LastAccessTime);
                AddAttributeWin32Time(prop, "Win32LastModifiedTime", Properties.Win32LastModifiedTime);
                AddAttributeFileAttributes(prop, "Win32FileAttributes", Properties.Win32FileAttributes);
            }

            private void AddAttributeWin32Time(XmlElement prop, string name, DateTime? value)
            {
                if(value is DateTime time)
                {
                    // Appends a readable copy of the time as an XML comment beside the numeric
                    // value.
                    var comment = prop.OwnerDocument.CreateComment(time.ToString("r"));
                    prop.AppendChild(comment);

                    var element = prop.OwnerDocument.CreateElement(
                        "Z",
                        name, DAVXmlDocument.MsWin32NamespaceURI);
                    long interval = time.ToFileTimeUtc();
                    // Truncates to whole seconds: 10,000,000 ticks of 100 ns make one second, e.g.
                    // 132000000012345678 becomes 132000000010000000.
                    interval = (interval / 10000000) * 10000000;
                    element.InnerText = interval.ToString();
                    prop.AppendChild(element);
                }
            }

            private void AddAttributeFileAttributes(XmlElement prop, string name, uint? fa)
            {
                if(fa is uint val)
                {
                    var element = prop.OwnerDocument.CreateElement(
                        "Z",
                        name, DAVXmlDocument.MsWin32NamespaceURI);
                    // Written as eight hex digits, e.g. 0x10 becomes "00000010", matching the hex
                    // parse on input.
                    element.InnerText = val.ToString("X8");
                    prop.AppendChild(element);
                }
            }
            
            #endregion
        }

        #endregion
    }

    public class DavWin32Props
    {
        public DateTime? Win32CreationTime;
        public DateTime? Win32LastAccessTime;
        public DateTime? Win32LastModifiedTime;
        public uint? Win32FileAttributes;
    }
}
