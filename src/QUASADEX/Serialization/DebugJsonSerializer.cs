using QUASADEX.Interfaces;
using Newtonsoft.Json;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// Exclusive to debugging properties.
    /// </summary>
    public class DebugJsonSerializer : IDebugJsonSerializer
    {
        public JsonSerializerSettings Settings { get; private set; }

        public DebugJsonSerializer()
        {
            this.Settings = new JsonSerializerSettings();
            this.Settings.Formatting = Formatting.Indented;
            // Every object carries its type name, and output is indented for reading. Unlike the
            // CR JSON settings, there is no binder or converter.
            this.Settings.TypeNameHandling = TypeNameHandling.Objects;
        }

        /// <summary>
        /// Serialize an object into json display.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public string Serialize(object o)
        {
            return JsonConvert.SerializeObject(o, this.Settings);
        }
    }
}
