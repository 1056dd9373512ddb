/*
 * Serializes a fixed content-reference type set to unindented JSON and carries it as Base32 text
 * of its UTF-8 bytes, decoding in the reverse order before parsing.
 */
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Interfaces;
using QUASADEX.Serialization.Json;
using Common;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace QUASADEX.Serialization
{
    public class ContentReferenceSerializer
        :CJSerializer
    {
        public ContentReferenceSerializer( IExecutionTarget et)
            :base( TypeSet, et )
        {
            this.Indent = false;
        }

        public override string Serialize(object o)
        {
            return base.Serialize(o).ToUTF8().ToBase32();
        }

        public override object Deserialize(string text)
        {
            var buffer = Base32Encoding.GetBytes(text);
            text = Encoding.UTF8.GetString(buffer);
            return base.Deserialize(text);
        }
 

        /// <summary>
        /// The static initializer runs before any instance constructor, so TypeSet is ready when
        /// passed to the base constructor.
        /// </summary>
        public readonly static Type[] TypeSet = new ContentReferenceTypeSet().GetTypes().ToArray();
    }
}
