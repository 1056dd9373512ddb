/*
 * Runs one or more credential status actions named on a command node and collects what each one
 * produces. The caller must call WithManager and WithNode before Execute, because the lazily built
 * action list and namespace handle both read Node on first use. Each action name maps to a method.
 * Listing flattens every container of the manager into results, and container protection reads the
 * root element of an XML file to pick a protection handler. Results build up in a shared list,
 * which Execute passes to NormalizeResults after every action has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Security;
using QUASADEX.Operations;
using QUASADEX.Security.Abstract;

using Common;


namespace QUASADEX.Security.Operations
{
	internal class CredentialStatusOperation : CredentialOperation
	{
		/// <summary>
		/// Pairs a parameterless method with the action name as the caller spelled it, keeping its
		/// original case.
		/// </summary>
		protected class ActionDescriptor
		{
			public Action		Action	{ get; }
			public string		Label	{ get; }

			public ActionDescriptor(Action action, string label = null)
			{
				Action	= action;
				Label	= label;
			}
		}

		/// <summary>
		/// Built on first access, so Node must be set before Actions or File is read; an unknown
		/// action name therefore throws from Execute, not from WithNode.
		/// </summary>
		private readonly Lazy<ActionDescriptor[]>	_actions;
		private readonly Lazy<INamespaceHandle>		_file;
		/// <summary>
		/// Each action appends one entry, so two listed actions yield two entries in the order they
		/// ran.
		/// </summary>
		private readonly List<object>				_results;

		protected ActionDescriptor[]	Actions => _actions.Value;
		protected INamespaceHandle		File	=> _file.Value;
		protected CredentialStatusCommand Node	{ get; private set; }

		public CredentialStatusOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
			_actions	= new Lazy<ActionDescriptor[]>(() => ValidateActions().ToArray());
			_file		= new Lazy<INamespaceHandle>(ValidateFile);
			_results	= new List<object>();
		}

		public CredentialStatusOperation WithManager(ICredentialManager manager)
		{
			SetManager(manager);
			return this;
		}

		public CredentialStatusOperation WithNode(CredentialStatusCommand node)
		{
			// Node.Actor is read at once, so a null node throws here.
			Node 			= node;
			SetActor(Node.Actor);
			return this;
		}

		private IEnumerable<ActionDescriptor> ValidateActions()
		{
			// When the node gives no actions, the single name default stands in, which lists
			// credentials; the iterator is lazy, so arguments are checked only when the Lazy
			// builds its array.
			IEnumerable<object> arguments = Node.Actions ?? new List<object>() { "default" };

			foreach(object argument in arguments)
			{
				yield return ValidateAction(argument);
			}
		}

		private ActionDescriptor ValidateAction(object argument)
		{
			string action = ExpressionConverter.ConvertToString(EC, argument);

			// Matching ignores case, so LIST and List both select ListCredentials, while the
			// descriptor keeps the spelling as given.
			switch(action.ToLower())
			{
				case "list"  :
				case "default":	return new ActionDescriptor(ListCredentials, action);
				case "container-protect":	return new ActionDescriptor(ContainerProtect, action);
				default			: throw new ArgumentException("E3452-05: credential status action " + action.Quote() + " was not accepted.");
			}
		}

		private INamespaceHandle ValidateFile()
		{
			return NamespaceResolver.ResolveNamespace(EC, Node.Location, false);
		}

		public object Execute()
		{
			foreach(ActionDescriptor action in Actions)
			{
				action.Action.Invoke();
			}

			return NormalizeResults(_results);
		}

		private void ListCredentials()
		{
			CredentialResultCollection results = new CredentialResultCollection();

			// Each container gives its own entry first, followed by any credentials it enumerates
			// as a catalog; two containers, one of them a catalog of three credentials, give five
			// results.
			results.Results	= Manager.Containers.SelectMany(ConvertContainerResult).ToList();

			_results.Add(results);
		}

		private void ContainerProtect()
		{
			Object result;

			// File is resolved here on first use, and a non-XML content type is rejected before
			// the file is opened.
			if(File.ContentType is XmlContentType content)
			{
				IPasswordContainerProtection protection;

				using(Stream stream = Target.ReadFile(File))
				{
					using(XmlReader xmlreader = XmlReader.Create(stream))
					{
						// MoveToContent skips the declaration and whitespace, so NamespaceURI and
						// LocalName describe the root element that selects the handler.
						xmlreader.MoveToContent();

						IEnumerable<Type> handlers	= Target.QueryXmlHandlers(xmlreader.NamespaceURI, xmlreader.LocalName).OfType<Type>().Where(t => typeof(IPasswordContainerProtection).IsAssignableFrom(t));

						if(handlers.Any() == false)
						{
							throw new NotSupportedException("E3452-12: container element " + (xmlreader.NamespaceURI + ":" + xmlreader.LocalName).Quote() + " handler unavailable.");
						}

						// The first matching handler type is used, built with the execution
						// context as its only constructor argument; ProtectionControl runs only
						// after the reader is closed and receives the handle rather than the
						// stream.
						protection	= (IPasswordContainerProtection) Activator.CreateInstance(handlers.First(), EC);
						protection	= protection.WithActor(Actor);
					}
				}

				result	= protection.ProtectionControl(File, "encrypt");
			}
			else
			{
				throw new NotSupportedException("E3452-09: container format [" + File.ContentType + "] was not supported.");
			}

			_results.Add(result);
		}

		/// <summary>
		/// Lazy iterator: the container's own record with installed status comes first, and catalog
		/// entries are produced only as SelectMany pulls them.
		/// </summary>
		private IEnumerable<CredentialResult> ConvertContainerResult(IPasswordContainer container)
		{
			CredentialResult result = new CredentialResult();

			result.SourceURI		= container.URI;
			result.Implementation	= container.GetType();
			result.Status			= ObjectState.installed;

			yield return result;

			if(container is IPasswordCatalog catalog)
			{
				foreach(CredentialResult cr in catalog.EnumerateCredentials())
				{
					yield return cr;
				}
			}
		}
	}
}
