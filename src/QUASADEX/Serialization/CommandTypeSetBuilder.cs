/*
 * Rebuilds a command type set descriptor so that it also covers newly supplied types: existing
 * entries keep their numbers, new types take a top-level syntax id from their attribute or the
 * next free number, and the result carries the same key with the version raised by one.
 * CommandTypeSetLoader turns a descriptor back into a frozen SerializationTypeCollection by
 * resolving each entry's names to a type, and Update relies on it to learn which types and numbers
 * are already in use.
 */
using QUASADEX.Attributes;
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Language.TypeSets;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QUASADEX.Serialization
{
    public class CommandTypeSetBuilder
    {
        /// <summary>
        /// Returns false and hands back desc unchanged when no concrete new type was found;
        /// otherwise returns true with a new descriptor.
        /// </summary>
        public bool Update( CommandTypeSetDescriptor desc, IEnumerable<Type> types, out CommandTypeSetDescriptor result )
        {
            var temp = new Dictionary<Type, CommandTypeDescriptor>();
            var old = new CommandTypeSetLoader().Load( desc );

            foreach (var e in old.Types)
            {

                var item = new CommandTypeDescriptor();

                item.Number = old.GetNumericTypeIdentifier( e );
                item.Names.Add( e.Name );
                item.Names.Add( e.FullName );

                temp.Add(e, item);
            }

            Log.Debug("loaded {0} types ...", old.Types.Count());

            // Lazy query; it is enumerated here and again when the result list is built, so types
            // is enumerated twice.
            var news = types.Where(t => !old.Contains(t));

            var added = new HashSet<Type>();
            int count = 0;

            var appended = new List<CommandTypeDescriptor>();

            foreach (var t in news)
            {
                Log.Debug("adding {0} ...", t.Name );

                if (t.IsAbstract)
                    continue;

                // Skips repeats of a type in the input so temp.Add is not called twice for it.
                if (added.Add(t) == false)
                    continue;

                bool toplevel = false;

                // The first attribute marked IsTopLevel fixes the type's number to its ID;
                // attributes without that flag are ignored.
                foreach (var sa in t.GetCustomAttributes<SerializationSyntaxAttribute>(false))
                {
                    if (sa.IsTopLevel)
                    {
                        var item = new CommandTypeDescriptor();
                        item.Number = (int)sa.ID;
                        item.Names.Add(t.Name);
                        item.Names.Add(t.FullName);

                        temp.Add(t, item);

                        count++;
                        toplevel = true;
                        break;
                    }
                }

                if (toplevel == false)
                {
                    var item = new CommandTypeDescriptor();
                    item.Names.Add(t.Name);
                    item.Names.Add(t.FullName);

                    temp.Add(t, item);

                    appended.Add(item);
                    count++;
                }
            }

            if (count == 0)
            {
                Log.Debug("no changes.");
                result = desc;
                return false;
            }

            // allocate syntax for new types...
            int last = temp.Values.Max( e => e.Number );
            // count is above zero here, so temp is not empty and Max has values. Appended types
            // are numbered upward from the highest number in temp, e.g. a highest number of 20
            // gives two appended types 21 and 22.
            foreach( var item in appended )
            {
                item.Number = ++last;
                Log.Debug("allocated {0} for {1}.", item.Number, item.Names.First());
            }

            Log.Debug("update {0} types ...", temp.Count );

            // update descriptor

            result = new CommandTypeSetDescriptor();
            result.Key = desc.Key;
            result.Version = desc.Version + 1;
            // Old types come first in their loaded order, then new types in input order with
            // repeats and abstract types dropped.
            foreach (var n in old.Types.Concat(news.Distinct()))
            {
                if (n.IsAbstract)
                    continue;

                result.Descriptors.Add(temp[n]);
            }
            return true;
         
        }
      
    }

    class CommandTypeSetLoader
    {
        public SerializationTypeCollection Load(CommandTypeSetDescriptor desc)
        {
            var types = new List<Type>();
            var temp = new Dictionary<Type, CommandTypeDescriptor>();

            foreach (var item in desc.Descriptors)
            {
                Type t = null;

                foreach (var name in item.Names)
                {
                    // Resolver exceptions are ignored so the next name can be tried; the first
                    // name that resolves wins.
                    try
                    {
                        t = PartialTypeResolver.Resolve(name);
                    }
                    catch (Exception)
                    {
                    }

                    if (null != t)
                        break;
                }

                if (null == t)
                    throw new Exception("type " + item.Number + " unresolved.");

                if (temp.ContainsKey(t))
                    throw new Exception("type [" + t.Name + "] already in serialization set.");

                temp.Add(t, item);

                types.Add(t);
            }

            var result = new SerializationTypeCollection(types);

            foreach (var item in temp)
            {
                result.AddTypeIdentifier(item.Key, item.Value.Number);
            }

            result.Freeze();

            return result;
        }
    }
}
