/*
 * Builds an indented XML trace of an operation in memory and returns it as text. The constructor
 * opens a root element named by the operation tag, and Start, End, Write and the bracket helpers
 * nest elements under it. A depth counter tracks open elements so that Finish, called from GetText
 * and Dispose, can close whatever is still open. WriteObject turns any value into XML by checking
 * its type against a fixed sequence of cases, and it recurses through collections and expanded
 * objects. Dispose raises OnDisposing so that an owning operation can drop its references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using static System.FormattableString;

using Common;
using Common.Xml;

using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Extensions;
using QUASADEX.Commands;
using QUASADEX.Trust;
using QUASADEX.Commands.Catalog;

using Cube;
using Cube.Interface;


using Common.Logging;
using QUASADEX.Logging;

namespace QUASADEX.Operations
{
    /// <summary>
    /// Represents a journal object that can be used to automatically generate a payload message representing an operation's journal trace
    /// with traces from other XmlJournalWriter objects. An example of an operation that uses such nested journals is JIT generation.
    /// </summary>
    /// <remarks>
    /// An important part of this class is the overridden object disposal: since the object is designed to work with a 'using' bracket,
    /// it automatically generates an OperationJournalPayload for the Operation class that is bound to it.
    /// </remarks>
    public class OperationJournalWriter : JournalWriter
    {
        /// <summary>
        /// Every element and attribute goes through this writer into _text, with no XML
        /// declaration.
        /// </summary>
        protected XmlWriter                     Writer              { get; private set; }
        private StringBuilder                   _text               = new StringBuilder();
        /// <summary>
        /// Number of elements opened through Start and not yet closed through End. WriteLine and
        /// the direct WriteStartElement calls close their own elements and leave it unchanged.
        /// </summary>
        int                                     _depth              = 0;
        bool                                    _disposed;


        /// <summary>
        /// Raised once, on the first Dispose, after all elements are closed; the event args passed
        /// are null.
        /// </summary>
        public event EventHandler               OnDisposing;

        public OperationJournalWriter ( string optag, IExecutionContext ec = null )
        {
            Writer = XmlWriter.Create ( _text, new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true } );

            // The root element must be open before the attributes below, because
            // WriteAttributeString attaches to the element that is currently open.
            Start ( optag );

            if ( ec != null )
            {
                Writer.WriteAttributeString ( "target", ec.Target.ToString() );
                Writer.WriteAttributeString ( "ec", ec.ToString() );
            }
        }

        public OperationJournalWriter ( Type type, string method ) : this ( type.FullName + "." + method )  {}

        #region Overrides

        /// <summary>
        /// The _disposed flag makes a repeated Dispose a no-op, so Finish and OnDisposing run only
        /// once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;

                Finish();

                if (OnDisposing != null)
                {
                    OnDisposing(this, null);
                }
            }
        }

        [SuppressMessage ( "Microsoft.Design", "CA1062" ) ]
        public override void Write ( string element, object argument )
        {
            // Wraps the value in an element named by the element argument. Depth stays balanced
            // because Start and End pair up around WriteObject.
            Start ( element );
            WriteObject ( argument );
            End();
        }

        public override void Start(string tag)
        {
            Writer.WriteStartElement(tag);
            _depth++;
        }

        public override void End()
        {
            Writer.WriteEndElement();
            _depth--;
        }

        #endregion

        public void WriteLine(string text)
        {
            // The <p> element is opened and closed here directly, so _depth is not touched.
            Writer.WriteStartElement("p");
            Writer.WriteString(text);
            Writer.WriteEndElement();
        }

        public void WriteEmptyElement(string element)
        {
            Start(element);
            End();
        }

        /// <summary>
        /// The order of the checks matters. Enums are value types, so they are tested first.
        /// Strings are tested before the collection cases. A byte[] and an
        /// IEnumerable&lt;string&gt; would otherwise fall into WriteCollection. Types matched by
        /// ShouldExpand are expanded even if they also implement IPrincipalHandle or IHandleObject.
        /// A null argument writes nothing.
        /// </summary>
        [SuppressMessage ( "Microsoft.Design", "CA1062" ), SuppressMessage ( "Microsoft.Design", "CA1031" ) ]
        public void WriteObject(object argument)
        {
            if (argument == null) return;

            Type type = argument.GetType();

            if (type.IsEnum)
            {
                // Writes the enum's name followed by its numeric value; for example, a member
                // whose underlying value is 2 gives "Name (2)".
                Writer.WriteString(argument.ToString() + " (" + Convert.ToInt64(argument).ToString() + ")");
                return;
            }

            if (argument is string || type.IsValueType)
            {
                Writer.WriteString(argument.ToString());
                return;
            }

            var data = argument as byte[];
            if (data != null)
            {
                // Byte arrays are rendered as text through ToHex(0, 64) instead of as a collection
                // of numbers.
                Writer.WriteString(data.ToHex(0, 64));
                return;
            }

            var collectionofstrings = argument as IEnumerable<string>;

            if (collectionofstrings != null)
            {
                // Members are joined with single spaces into one text node.
                Writer.WriteString(collectionofstrings.ToSeparatorList(" "));
                return;
            }

            var ts = argument as TrustStatement;

            if (ts != null)
            {
                WriteTrustStatement(ts);
                return;
            }

            var journalizable = argument as IJournalizable;
            if (journalizable != null)
            {
                journalizable.WriteTo(this);
                return;
            }

            var qualifier = argument as IQualifier;
            if (qualifier != null)
            {
                Writer.WriteElementString(qualifier.GetType().Name, qualifier.ToDisplayName());
                return;
            }

            // Reached only after the string, byte[] and IEnumerable<string> cases, so this handles
            // any other sequence.
            var enumerable = argument as IEnumerable;
            if (enumerable != null)
            {
                WriteCollection(enumerable);
                return;
            }

            var ac = argument as AccessControl;

            if (ac != null)
            {
                WriteAccessControl(ac);
                return;
            }

            var serial = argument as IXmlSerializable;
            if (serial != null)
            {
                // The object writes its own XML into the shared writer at the current position.
                serial.WriteXml(Writer);
                return;
            }

            var id = argument as BinaryIdentifier;

            if ( id != null )
            {
                Writer.WriteStartElement ( argument.GetType().Name );
                Writer.WriteAttributeString ( "id", id.Data.To20String() );
                Writer.WriteEndElement();
                return;
            }

            // Types named by ShouldExpand get an element named after the type, with one child
            // element per non-null data member, written recursively through Write.
            if ( ShouldExpand ( argument ) )
            {
                Writer.WriteStartElement ( argument.GetType().Name );
                WriteObjectElements ( argument );
                Writer.WriteEndElement();

                return;
            }

            var pid = argument as IPrincipalHandle;
            if (pid != null)
            {
                WritePrincipal(pid);
                return;
            }

            var iho = argument as IHandleObject;
            if (iho != null)
            {
                // Attributes go onto the element the caller has open. This only works if nothing
                // has yet been written inside that element, because XmlWriter rejects attributes
                // after content.
                if (iho is IObjectWithURI uoh)
                {
                    Writer.WriteAttributeString("uri", uoh.URI);
                }
                WriteHandleObject(iho);
                return;
            }

            var t = argument as Type;
            if (t != null)
            {
                Writer.WriteStartElement(t.Name);
                Writer.WriteEndElement();
                return;
            }

            var e = argument as Exception;
            if (e != null)
            {
                Writer.WriteStartElement(argument.GetType().Name);
                Writer.WriteString(e.ToSummaryString());
                Writer.WriteEndElement();
                return;
            }

            // Fallback for all remaining types: an optional uri attribute on the caller's element,
            // then an empty element named after the type.
            var uo = argument as IObjectWithURI;
            if (uo != null)
            {
                Writer.WriteAttributeString("uri", uo.URI);
            }

            Writer.WriteStartElement(argument.GetType().Name);
            Writer.WriteEndElement();
        }

        private void WriteHandleObject(IHandleObject handle)
        {
            // Adds an id attribute to the caller's open element and then writes the handle's
            // string form as text.
            Writer.WriteAttributeString("id", handle.ID.ToString());
            Writer.WriteString(handle.ToString());
        }

        private void WritePrincipal(IPrincipalHandle principal)
        {
            Writer.WriteStartElement("SecurityPrincipal");
            Writer.WriteAttributeString("Name", principal.Name);
            Writer.WriteAttributeString("Implementation", principal.GetType().FullName);
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an Exception and its value to the journal.
        /// </summary>
        /// <param name="ex">The exception instance to be written.</param>
        public void WriteError(Exception ex)
        {
            // Wraps the Message and StackTrace elements in an element named after the exception
            // type. The bracket closes it even if writing throws.
            using ( CreateBracket ( ex.GetType().Name ) )
            {
                Write("Message", ex.ToSummaryString());
                Write("StackTrace", ex.StackTrace);
            }
        }

        /// <summary>
        /// Just a convenience method to create boilerplat xml tags that have attributes instead of values.
        /// </summary>
        /// <param name="element"></param>
        public void CreateXml(string element, Action<XmlWriter> write)
        {
            Start(element);
            write(Writer);
            End();
        }

        /// <summary>
        /// The write callback runs right after the element is opened, so it can add attributes to
        /// the new element. The element stays open until the returned object is disposed.
        /// </summary>
        public IDisposable CreateBracket(string element, Action<XmlWriter> write = null )
        {
            var disp = new ElementBracket(this, element);

            if ( write != null ) write(Writer);

            return disp;
        }

        public string GetText()
        {
            // Closes every open element first, including the root, so the returned text is
            // well-formed XML.
            Finish();
            return _text.ToString();
        }

        private void WriteCollection ( IEnumerable collection )
        {
            var first = true;

            // An empty collection writes nothing at all, not even the collection element. The
            // sequence is enumerated twice, once to count it and once to write it.
            if ( collection.Cast<object>().Count() > 0 )
            {
                Writer.WriteStartElement("collection");

                foreach ( var o in collection )
                {
                    // A space is placed before every string item except the first string, so the
                    // items "a" and "b" come out as "a b". Non-string items get no separator.
                    if ( o is string )
                    {
                        if ( first ) first = false;
                        else Writer.WriteString ( " " );
                    }

                    WriteObject ( o );
                }

                Writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Expands any type whose full name starts with "QUASADEX.Language" or contains
        /// ".Commands.".
        /// </summary>
        private bool ShouldExpand ( object argument )
        {
            var name = argument.GetType().FullName;

            var expand  = name.StartsWith ( "QUASADEX.Language" ) || name.Contains(".Commands.");

            return expand;
        }

        private void WriteObjectElements ( object argument )
        {
            object         value;

            foreach ( var member in argument.GetType().GetDataMembers() )
            {
                // Members declared by System types are skipped, so only the object's own data
                // appears in the journal.
                if ( member.Info.DeclaringType.FullName.StartsWith ( "System." ) ) continue;

                value = member.GetValue ( argument );

                if ( value != null )
                {
                    Write ( member.Name, value );
                }
            }
        }

        private void Finish()
        {
            // Closes only the elements counted in _depth, down to and including the root.
            while ( _depth > 0 ) 
                End(); 

            Writer.Flush();
        }

        private void WriteAccessControl ( AccessControl argument )
        {
            Writer.WriteStartElement ( argument.GetType().Name );
            WriteAccessControlLine ( "Read", argument.Readers );
            WriteAccessControlLine ( "Write", argument.Writers );
            WriteAccessControlLine ( "Owner", argument.Owners );
            Writer.WriteEndElement();
        }

        private void WriteAccessControlLine ( string tag, string[] members )
        {
            // Null or empty lists produce no element.
            if ( members != null && members.Any() )
            {
                Writer.WriteStartElement ( tag );
                Writer.WriteString ( members.ToSeparatorList() );
                Writer.WriteEndElement();
            }
        }

        private void WriteTrustStatement ( TrustStatement argument )
        {
            Writer.WriteElementString ( argument.GetType().Name, ObjectFactory.CreateInstance<ITrustStatementConverter>().ToDebugString ( argument ) );
        }

        /// <summary>
        /// Opens an element on construction and closes it once on Dispose. Clearing _writer makes a
        /// second Dispose do nothing.
        /// </summary>
        private sealed class ElementBracket : IDisposable
        {
            private OperationJournalWriter                      _writer;

            public ElementBracket ( OperationJournalWriter writer, string element )
            {
                ( _writer = writer ).Start ( element );
            }

            public void Dispose ()
            {
                if (_writer != null)
                {
                    _writer.End();
                    _writer = null;
                }
            }
        }

    }
}
