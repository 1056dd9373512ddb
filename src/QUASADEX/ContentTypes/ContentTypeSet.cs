/*
 * Keeps a set of content types de-duplicated by exact runtime type, storing one instance per type
 * beside the type itself. Every adder and constructor funnels into Add(ContentType), and Add(Type)
 * builds a fresh instance first. Contains and Intersects test inheritance rather than equality,
 * and their directions differ. The file also declares the base categories, the wildcard and empty
 * types, a resource type list, and a type that records an arbitrary extension and MIME string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Image;
using QUASADEX.ContentTypes.Video;
using Common;

namespace QUASADEX.ContentTypes
{
    public class ContentTypeSet : IEnumerable<Type>
    {
        /// <summary>
        /// The collection of literal content type instances.</summary>
        public IEnumerable<ContentType> Values { get { return _top; }}
        /// <summary>
        /// Instances in insertion order, one per runtime type; the first instance added for a type
        /// is kept and later ones are dropped, even if their fields differ.
        /// </summary>
        readonly List<ContentType> _top = new List<ContentType> ();
        readonly HashSet<Type> _types = new HashSet<Type> ();


        public ContentTypeSet ()
        {}

        public ContentTypeSet (params ContentType[] types)
        {
            foreach (ContentType t in types)
                Add (t);
        }

        /// <summary>
        /// Copies types, not instances: each type in other is re-created through Add(Type), so
        /// per-instance fields such as those of UnspecifiedContentType are not carried over.
        /// </summary>
        public ContentTypeSet (ContentTypeSet other)
        {
            foreach (Type t in other)
                Add (t);
        }

        public override string ToString ()
        {
            return _types.Select (t => t.Name).ToSeparatorList();
        }

        public void Add(ContentType stype)
        {
            // we do need literal references to the content types
            if (_types.Add(stype.GetType()))
            {
                _top.Add(stype);
            }
        }

        /// <summary>
        /// Needs a public parameterless constructor; Activator.CreateInstance throws for abstract
        /// types, and the cast throws if argument is not a ContentType.
        /// </summary>
        public void Add(Type argument)
        {
            var instance = (ContentType) Activator.CreateInstance(argument);
            Add(instance);
        }

        public void AddRange(IEnumerable<ContentType> types)
        {
            foreach (ContentType t in types)
                Add(t);
        }

        /// <summary>
        /// Unlike the copy constructor, this shares the other set's instances instead of creating
        /// new ones.
        /// </summary>
        public void Add(ContentTypeSet set)
        {
            foreach (ContentType stype in set.Values)
            {
                Add(stype);
            }
        }

        /// <summary>
        /// True when some member type equals or is a base of the instance's type; for example, a
        /// set holding ImageContentType contains a PngImageContentType instance.
        /// </summary>
        public bool Contains(ContentType stype)
        {
            return _types.Any(t => t.IsAssignableFrom(stype.GetType()));
        }

        /// <summary>
        /// Works in the opposite direction: a set holding PngImageContentType contains
        /// typeof(ImageContentType), but a set holding only ImageContentType does not contain
        /// typeof(PngImageContentType).
        /// </summary>
        public bool Contains(Type type)
        {
            return _types.Any(t => type.IsAssignableFrom(t));
        }

        /// <summary>
        /// True when other holds a type equal to or derived from one of this set's types: this
        /// {ImageContentType} with other {PngImageContentType} gives true, and swapping the two
        /// gives false.
        /// </summary>
        public bool Intersects(ContentTypeSet other)
        {
            return _types.Any(t => other.Any(v => t.IsAssignableFrom(v)));
        }


        public IEnumerator<Type> GetEnumerator()
        {
            return _types.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _types.GetEnumerator();
        }
    }

    public class ResourceContentTypeSet : ITypeSet
    {
        [GeneratorIgnore()]
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(PngImageContentType);
            yield return typeof(JpegImageContentType);
            yield return typeof(SvgImageContentType);
            yield return typeof(GifImageContentType);
            yield return typeof(Mp4VideoContentType);
        }
    }

    public abstract class AbstractContentType : ContentType
    {  
    }

    [MimeType ("*/*")]
    public sealed class AnyContentType : AbstractContentType
    {
    }

    public sealed class NoContentType : AbstractContentType
    {
    }

    public abstract class CollectionContentType : ContentType {}
    public sealed class ContainerContentType : CollectionContentType {}

    public abstract class TextContentType : ContentType { }

    [MimeType("image/*")]
    public class ImageContentType : ContentType, ResourceContentType, QUASADEX.ContentTypes.Abstract.IImageContentType {}

    public class AudioContentType : ContentType {}
    public class VideoContentType : ContentType {}
    
    
    [MimeType("application/octet-stream")]
    public sealed class UnspecifiedContentType:ContentType
    {
        public string FileExtension;
        public string MIME;


        public UnspecifiedContentType ()
        {
        }

        /// <summary>
        /// Path.GetExtension keeps the leading dot, so "a.bin" gives ".bin"; an empty extension or
        /// MIME string leaves the field null.
        /// </summary>
        public UnspecifiedContentType (string filename, string mime)
        {
            string ext = System.IO.Path.GetExtension (filename);

            if (!string.IsNullOrEmpty (ext))
            {
                FileExtension = ext;
            }
            if (!string.IsNullOrEmpty (mime))
            {
                MIME = mime;
            }
        }

        /// <summary>
        /// With MIME null, the suffix reads "(.bin, )", since a null string appends as empty.
        /// </summary>
        public override string ToString ()
        {
            return base.ToString () + "(" + FileExtension + ", " + MIME + ")";
        }
    }
}
