namespace QUASADEX.Extensions
{
	using Common;
	using Common.Xml;

	using static QUASADEX.Converter.CommonConverters;

	using System.Reflection;
	using QUASADEX.Commands.Content;
	using QUASADEX.Commands.Install;
	using System.Xml.Serialization;
	using QUASADEX.Interfaces;
	using System.Linq;
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// Provides extensions for operating systems.
	/// </summary>
	public static class ExecutionTargetInstallExtensions
	{
		/// <summary>
		/// Configures the components required before a platform can be installed.
		/// </summary>
		/// <param name="et">The operating system.</param>
		/// <param name="programversion">The version the assemblies are in.</param>
		/// <param name="primaryassembly">The primary assembly.</param>
		public static void InstallConfigure(this IExecutionTarget et, System.Version programversion, Assembly primaryassembly)
		{
			// This must run before InstallPlatform, since it sets up the components the platform
			// needs.
			et.Execute(new InstallConfigureCommand { ProgramVersion = programversion, PrimaryAssembly = primaryassembly });
		}

		/// <summary>
		/// Installs the platform with its new environment.
		/// </summary>
		/// <param name="et">The operating system.</param>
		/// <param name="identifier">The identifier for the platform.</param>
		public static IExecutionTarget InstallPlatform(this IExecutionTarget et, object identifier = null)
		{
			et.Execute(new InstallPlatformCommand { Identifier = identifier });

			// The same target is returned, so calls can be chained.
			return et;
		}

		/// <summary>
		/// Writes the specified log message to all log targets registered.
		/// </summary>
		/// <param name="et">The operating system.</param>
		/// <param name="log">The log.</param>
		public static void WriteLog(this IExecutionTarget et, ILogMessage log)
		{
			// Targets without a log sink drop the message without any error.
			if (et is IExecutionLogSink etls)
			{
				etls.AddLogMessage(log);
			}
		}

		/// <summary>
		/// Registers a specified XML content type on all nodes in the context tree.
		/// </summary>
		/// <param name="et">The operating system that represents the context tree.</param>
		/// <param name="ns">The XML namespace of the element.</param>
		/// <param name="lname">The XML local name of the element.</param>
		/// <param name="type">The serialization type of the element.</param>
		public static void RegisterXmlType(this IExecutionTarget et, string ns, string lname, Type type)
		{
			et.Execute(new SerializationTypeRegisterCommand() 
				{
					Argument = new ContentTypeDescriptor() 
					{
						NamespaceURI = ns,
						LocalName = lname
					},
					
					SerializationType = type
				});
		}

		/// <summary>
		/// Registers a content type with an optional handler on the target.
		/// </summary>
		public static void RegisterContentType(this IExecutionTarget et, object contenttype, object handler = null)
		{
			et.Execute(new ContentTypeRegisterCommand() { ContentType = contenttype, Handler = handler });
		}

		/// <summary>
		/// Queries the XML type for an XML schema element.
		/// </summary>
		/// <param name="et">The operating system that represents the context tree.</param>
		/// <param name="ns">The XML namespace of the element.</param>
		/// <param name="lname">The XML local name of the element.</param>
		/// <returns>The type registered for the specified XML schema element. Exception if none is registered.</returns>
		public static Type QueryXmlType(this IExecutionTarget et, string ns, string lname)
		{
			var types = et.QueryXmlTypes(ns, lname);

			// Types that implement IXmlSerializable are preferred over IXmlSerializer types. The
			// first match in registration order is used.
			var result = types.Where(t => typeof(IXmlSerializable).IsAssignableFrom(t)).FirstOrDefault();

			if (null == result)
			{
				result = types.Where(t => typeof(IXmlSerializer).IsAssignableFrom(t)).FirstOrDefault();

				if (null == result)
				{
					throw new Exception("no serialization object found for XML namespace " + ns.Quote() + ".");
				}
			}

			return result;
		}

		/// <summary>
		/// Queries the XML content type handlers registered for the specified element;
		/// </summary>
		/// <param name="et">The operating system that represents the context tree.</param>
		/// <param name="ns">The XML namespace of the element.</param>
		/// <param name="lname">The XML local name of the element.</param>
		/// <returns>The handlers registered for the specified element.</returns>
		public static IEnumerable<object> QueryXmlHandlers(this IExecutionTarget et, string ns, string lname)
		{
			IEnumerable<object> result;

			result = (object[])et.Execute(new ContentTypeQueryCommand(new ContentTypeDescriptor() { NamespaceURI = ns, LocalName = lname }));

			return result;
		}

		/// <summary>
		/// Queries the XML types registered for the specified element;
		/// </summary>
		/// <param name="et">The operating system that represents the context tree.</param>
		/// <param name="ns">The XML namespace of the element.</param>
		/// <param name="lname">The XML local name of the element.</param>
		/// <returns>The types registered for the specified element.</returns>
		public static IEnumerable<Type> QueryXmlTypes(this IExecutionTarget et, string ns, string lname)
		{
			IEnumerable<Type> result;

			// Handlers registered for the element are filtered out, so only Type entries remain.
			// ToList runs the query once, before the result is returned.
			result = ((object[])et.Execute(new ContentTypeQueryCommand(new ContentTypeDescriptor() { NamespaceURI = ns, LocalName = lname }))).OfType<Type>().ToList();

			return result;
		}
	}
}
