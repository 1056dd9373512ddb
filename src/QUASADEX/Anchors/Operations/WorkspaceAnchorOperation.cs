/*
 * Derives a workspace anchor by hashing, with ToSHA256, a text key built from the actor's
 * qualified name and a workspace name. The same actor and name therefore always give the same
 * anchor. The operation uses the default identity, and it logs the key only when verbose output is
 * on.
 */
using System;
using System.Linq;
using System.Resources;
using System.Xml.XPath;
using System.Xml.Schema;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using Cube.Interface.Security;
using Cube.Interface;
using QUASADEX.Logging;
using QUASADEX.Exceptions;
using QUASADEX.Operations;
using QUASADEX.Security;
using QUASADEX.Security.Abstract;
using QUASADEX.Commands.Diagnostics;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Commands.Security;
using Cube.Exceptions;
using Security;
using Common;

namespace QUASADEX.Anchors.Operations
{
	internal class WorkspaceAnchorOperation : StandardOperation
	{
		/// <summary>
		/// Key and Name are computed once on first read and then cached, so later changes to Node
		/// or the actor do not change them.
		/// </summary>
		private readonly Lazy<String> _key;
		private readonly Lazy<String> _name;

		protected String Key { get => _key.Value; }
		protected String Name { get => _name.Value; }
		protected WorkspaceAnchor Node { get; private set; }

		public override Boolean UseDefaultIdentity { get => true; }

		public WorkspaceAnchorOperation(
			IExecutionContext ec,
			OperationJournalWriter journal = null) :
			base(ec, journal)
		{
			_key = new Lazy<String>(ValidateKey);
			_name = new Lazy<String>(ValidateName);
		}

		/// <summary>
		/// Must be called before Execute, since the key reads the workspace name from Node.
		/// </summary>
		public WorkspaceAnchorOperation WithNode(WorkspaceAnchor node)
		{
			Node = node; SetActor(node.Identity);

			return this;
		}

		private String ValidateKey()
		{
			// Example: an actor with qualified name Q and workspace name default gives the key
			// quasadex:WorkspaceAnchor:Q:default.
			return "quasadex:WorkspaceAnchor:" + ActorRequired.QualifiedName + ":" + Name;
		}

		private String ValidateName()
		{
			// A node without a WorkspaceName uses default, which is still passed through the
			// expression converter.
			return ExpressionConverter.ConvertToString(this.EC, Node.WorkspaceName ?? "default");
		}

		public Byte[] Execute()
		{
			var result = Key.ToSHA256();

			if (ShowVerbose)
			{
				Log.CreateDebug().WithHeader(
					"M3699-02: workspace anchor " + result.To7String() + " from " + Key.Quote() + ".").
						Submit();
			}

			return result;
		}
	}
}
