/*
 * Reads the appSettings section of an XML configuration file into a name/value collection and
 * copies those values onto an object's data members whose names match the keys. LoadAppSettings
 * parses the file and hands its "add" elements to ConvertToNameValueCollection. ApplyTo then
 * consumes such a collection.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;

namespace Common
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Sets values from the appSettings interpreted as strings to fields (or properties) owned by an object. Values
        /// are converted to the types of the target fields (or properties), that must be one of <c>string</c> or a list
        /// of strings (<c>List&lt;string&gt;</c>).
        /// </summary>
        public static void ApplyTo(
            this NameValueCollection settings,
            object result
        )
        {
            foreach (FieldOrPropertyMember field in result.GetType().GetDataMembers())
            {
                string s = settings[field.Name];
                // Members without a matching key keep their current value.
                if (s != null)
                {
                    if (field.Type == typeof(string))
                    {
                        field.SetValue(result, s);
                    }
                    else if (field.Type == typeof(List<string>))
                    {
                        // Example: " a; b ;c" becomes ["a", "b", "c"]. Empty segments are kept, so
                        // "a;;b" yields an empty middle item.
                        field.SetValue(result, s.Split(';').Select(item => item.Trim()).ToList());
                    }
                    else
                    {
                        // This is reached only when a key matches a member of another type.
                        // Members set earlier in the loop stay set.
                        throw new NotSupportedException($"E4572-11: unsupported parameter type [{field.Type.FullName}].");
                    }
                }
            }
        }

        /// <summary>
        /// Loads application settings from a <c>.xml</c> file in xml format.
        /// </summary>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public static NameValueCollection LoadAppSettings(
            string filename,
            bool optional = false
        )
        {
            NameValueCollection result = null;
            filename = filename ?? throw new ArgumentNullException(nameof(filename));
            if (File.Exists(filename))
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(filename);
                XmlElement appSettings = xml.SelectSingleNode("/configuration/appSettings") as XmlElement;

                if (appSettings != null)
                {
                    result = ConvertToNameValueCollection(appSettings.SelectNodes("add").OfType<XmlElement>());
                }
            }
            else if (!optional)
            {
                throw new FileNotFoundException($"E5181-14: configuration file {filename.Quote()} was not found.");
            }
            // This covers a file without an appSettings element and a missing optional file, so
            // callers never get null.
            result = result ?? new NameValueCollection();
            return result;
        }

        private static NameValueCollection ConvertToNameValueCollection(IEnumerable<XmlElement> settings)
        {
            NameValueCollection result = new NameValueCollection();
            foreach (XmlElement element in settings)
            {
                string key = element.GetAttribute("key");
                // GetAttribute returns an empty string for a missing attribute, so elements
                // without a key or with a blank key are skipped. A repeated key overwrites the
                // earlier one.
                if (key != null && !string.IsNullOrWhiteSpace(key))
                {
                    // A missing value attribute is stored as null, which ApplyTo treats as if the
                    // key were absent.
                    result[key] = element.HasAttribute("value") ? element.GetAttribute("value") : null;
                }
            }
            return result;
        }
    }
}
