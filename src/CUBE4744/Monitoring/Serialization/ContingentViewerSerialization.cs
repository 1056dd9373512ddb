/*
 * Reads and writes viewer JSON with Json.NET, adding a $type to every object and restricting which
 * types may be named. All instances share one BindHelper, which resolves incoming type names only
 * against the types of InterfaceTypeSet and writes outgoing types as their full name with no
 * assembly. The string overloads work on whole JSON texts. The stream overloads use a fresh
 * JsonSerializer built from the same settings and close the stream when done.
 */
#pragma warning disable CS1591


using System;
using System.CodeDom;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Common;
using System.CodeDom.Compiler;
using CUBE4744.Configuration;
using System.Text;


namespace CUBE4744.Monitoring.Serialization
{
    internal class ContingentViewerSerialization
    {
        private static readonly Lazy<ISerializationBinder> _binder = new Lazy<ISerializationBinder>(() => new BindHelper());
        

        public static ITypeSet InterfaceTypeSet = new ContingentViewerInterfaceTypeSet();

        public JsonSerializerSettings Settings { get; private set; }

        protected ISerializationBinder Binder => _binder.Value;



        public ContingentViewerSerialization()
        {
            this.Settings = new JsonSerializerSettings();
            this.Settings.SerializationBinder = Binder;
            this.Settings.Formatting = Formatting.Indented;
            // Objects mode writes a $type for every object but not for arrays or primitives, and
            // on reading, that $type decides which class is created.
            this.Settings.TypeNameHandling = TypeNameHandling.Objects;
            this.Settings.NullValueHandling = NullValueHandling.Ignore;
        }



        public object Deserialize(string argument)
        {
            return JsonConvert.DeserializeObject(argument, Settings);
        }

        public string Serialize(object argument)
        {
            return JsonConvert.SerializeObject(argument, this.Settings);
        }
        
        public void Serialize(object value, Stream s, bool leaveopen = false)
        {
            // UTF-8 without a byte order mark, so the output starts directly with the JSON.
            Encoding utf8 = new UTF8Encoding(false);

            // With leaveopen false, disposing the writer also closes s.
            using (StreamWriter tw = new StreamWriter(s, utf8, 16 * 1024, leaveopen))
            using (JsonTextWriter writer = new JsonTextWriter(tw))
            {
                this.CreateSerializer().Serialize(writer, value);
                writer.Flush();
            }
        }

        public object Deserialize(Stream s)
        {
            using (StreamReader reader = new StreamReader(s))
            using (JsonTextReader tr = new JsonTextReader(reader))
            {
                return CreateSerializer().Deserialize(tr);
            }
        }

        private JsonSerializer CreateSerializer() => JsonSerializer.Create(Settings);

        #region classes

        class BindHelper : System.Runtime.Serialization.SerializationBinder, ISerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type;

                // A type outside InterfaceTypeSet is refused with an exception instead of being
                // loaded, so incoming JSON can create only those types; the assembly name is
                // ignored.
                if (PartialTypeResolver.TryResolve(typeName, InterfaceTypeSet.GetTypes(), out type))
                {
                    return type;
                }
                else throw new NotSupportedException("E4777-08: CUBE viewer type [" + typeName + "] was not resolved.");
            }

            public override void BindToName(Type type, out string aname, out string typekey)
            {
                // No assembly name is written, so $type holds just the full type name, which
                // BindToType resolves again on reading.
                aname = null;
                typekey = type.FullName;
            }
        }
        #endregion
    }
}
