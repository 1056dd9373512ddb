/*
 * Converts loosely typed content-type arguments into a ContentTypeSet: sets, single types, runtime
 * Types, collections, descriptors, syntax nodes, strings, string arrays and null. ConvertToClass
 * is the hub, and the list and string-set entry points send each element back through it.
 * Descriptors are resolved by querying the execution target. When nothing matches, an unspecified
 * content type is used, logged once per MIME type through static state shared by every instance.
 * ConvertToMimeList and ToDebugString turn sets and descriptors back into text.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Content;
using QUASADEX.ContentTypes;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces.Converter;
using System;
using QUASADEX.Interfaces;
using System.Linq;
using QUASADEX.Language.Syntax;
using Common;
using LogObject = Common.Log;
using System.Collections.Generic;
using System.Reflection;

namespace QUASADEX.Converter
{
	public class ContentTypeConverter : ContentTypeBasicConverter, IContentTypeConverter
	{
		#region methods
		public ContentTypeSet ConvertToClass(IExecutionContext ec, object argument)
		{
			// Each case either returns or replaces argument with something closer to a set, so the
			// loop runs until a ContentTypeSet appears or an unknown type throws; for example
			// "text/plain" becomes a ContentTypeDescriptor through the string rule, and
			// ConvertSpecifier turns that into a set on the next pass.
			while (true)
			{
				switch (argument)
				{
				case ContentTypeSet ctypeset: return ctypeset;
				case ContentType ctype: argument = new ContentTypeSet(ctype); break;
				case Type ctypet when typeof(ContentType).IsAssignableFrom(ctypet): argument = Activator.CreateInstance(ctypet); break;
				case ContentTypeCollection ctypeset: argument = ConvertToClassList(ec, ctypeset.Types); break;
				case ContentTypeDescriptor desc: argument = ConvertSpecifier(ec, desc); break;
				case LabelSyntax syntax: argument = CommonConverters.ExpressionConverter.ConvertToString(ec, syntax); break;
				case ExpressionSyntax syntax: argument = CommonConverters.ExpressionConverter.ConvertToString(ec, syntax); break;
				case string stype: argument = new Rules.StringToContentTypeConversionRule().Apply(ec, stype); break;
				case string[] stypes: argument = ConvertToClassList(ec, stypes); break;
				// Null is not rejected: after the warning it becomes a set holding one
				// UnspecifiedContentType.
				case null: LogObject.Warning("E2157-13: [ContentTypeConverter] converting null argument to unspecified."); argument = new Rules.NullToContentTypeSetConversionRule().Apply(ec, argument); break;
				default: throw new ControllerConversionException(this, argument, typeof(ContentTypeSet));
				}
			}
		}

		public ContentType ConvertToContentType(IExecutionContext ec, object argument, Func<ContentType, bool> filter = null)
		{
			// With no filter the first value of the converted set is returned; FirstOrDefault
			// gives null when nothing passes.
			filter = filter ?? (e => true);
			return ConvertToClass(ec, argument).Values.Where(filter).FirstOrDefault();
		}

		public ContentTypeSet ConvertToClassList(IExecutionContext ec, IEnumerable<object> arguments)
		{
			ContentTypeSet mset = new ContentTypeSet();

			// A null sequence yields an empty set rather than an exception, and each element's
			// whole converted set is merged in.
			if (arguments != null)
			{
				foreach (object argument in arguments)
				{
					mset.Add(ConvertToClass(ec, argument));
				}
			}

			return mset;
		}

		/// <summary>
		/// Static, so once-per-MIME-type suppression of the log entry is shared by every converter
		/// instance; a null MimeType counts as one key.
		/// </summary>
		static readonly HashSet<string> _alreadywarned = new HashSet<string>();
		ContentTypeSet ConvertSpecifier(IExecutionContext ec, ContentTypeDescriptor descriptor)
		{
			ContentTypeQueryCommand category = new ContentTypeQueryCommand(descriptor);
			ContentTypeSet _mset = new ContentTypeSet();
			object[] _types = ec.Target.ExecuteExtract<object[]>(category);

			foreach (object type in _types)
			{
				// A ContentType instance is added and ends the scan, dropping later entries while
				// Type entries already seen stay; abstract Types, Types not deriving from
				// ContentType and other objects are skipped.
				if (type is ContentType ctype) { _mset.Add(ctype); break; }
				else if (type is Type mtype)
				{
					if (!mtype.IsAbstract && typeof(ContentType).IsAssignableFrom(mtype))
					{
						_mset.Add((ContentType)Activator.CreateInstance((Type)type));
					}
				}
			}

			// An empty result never leaves this method: the unspecified type built from the
			// descriptor's file name and MIME type is added instead.
			if (!_mset.Any())
			{
				ContentType umime = CreateUnspecifiedContentType(descriptor);

				if (_alreadywarned.Add(descriptor.MimeType))
				{
					LogObject.CreateDebug().WithSeverity(LogSeverity.Information).WithHeader("W2194-02: descriptor [{0}] no content type matched.", ToDebugString(descriptor)).Submit();
				}

				_mset.Add(umime);
			}

			return _mset;
		}

		public ContentTypeSet ConvertToContentTypeSet(IExecutionContext ec, object argument)
		{
			while (true)
			{
				switch (argument)
				{
				case ContentTypeSet ctypeset: return ctypeset;
				// Strings are split on ';' and trimmed, so "text/plain; text/html" yields one set
				// built from both parts; only sets and strings are accepted here.
				case string _type: argument = ConvertToClassList(ec, _type.Split(';').Select(e => e.Trim())); break;
				default: throw new ControllerConversionException(this, argument, typeof(ContentTypeSet));
				}
			}
		}

		public ContentType CreateUnspecifiedContentType(ContentTypeDescriptor descriptor)
		{
			return new UnspecifiedContentType(descriptor.FileName, descriptor.MimeType);
		}

		public IEnumerable<string> ConvertToMimeList(ContentTypeSet set)
		{
			// Every element of the set is cast to Type, and its MimeTypeAttribute values,
			// inherited ones included, are yielded lazily in ascending Priority order.
			foreach (Type type in set)
			{
				foreach (MimeTypeAttribute mime in type.GetCustomAttributes<MimeTypeAttribute>(true).OrderBy(e => e.Priority))
				{
					yield return mime.Mime;
				}
			}
		}

		public string ToDebugString(ContentTypeDescriptor descriptor)
		{
			List<string> list = new List<string>();

			// Only non-null parts appear, in the order MIME type, file name, namespace URI.
			if (descriptor.MimeType != null)
				list.Add(descriptor.MimeType);
			if (descriptor.FileName != null)
				list.Add(descriptor.FileName);
			if (descriptor.NamespaceURI != null)
				list.Add(descriptor.NamespaceURI);

			return "ContentTypeDescriptor(" + list.ToSeparatorList() + ")";
		}
		#endregion
	}
}
