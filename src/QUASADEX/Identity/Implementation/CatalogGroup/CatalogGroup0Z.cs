/*
 * The public layer of a catalog group. Initialize, Refresh and CommitChanges each queue an event
 * and block until it has been processed and validated. Table modification first runs the base
 * checks and then throws InvalidOperationException whenever CanModify is false. GetMembers adds
 * the catalog URI, owner and label to the member list built by the base class.
 */
using System;
using System.Linq;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;

using static QUASADEX.Converter.CommonConverters;

using QUASADEX.Identity.Implementation;

namespace QUASADEX.Identity.Implementation.CatalogGroup
{
	/// <remarks>
	/// 
	/// Modification while in Modified-state is only allowed via CommitChanges.
	/// 
	/// All other modification methods waitAndValidate.
	/// 
	/// </remarks>
	internal abstract class CatalogGroup0Z : CatalogGroup08Trust
	{
		#region Constructors
		protected CatalogGroup0Z(IExecutionTarget et) : base(et) { }
		#endregion

		#region Methods and operators

		/// <summary>
		/// Can't check this from callers thread
		/// </summary>
		protected override void OnBeforeTableModify()
		{
			base.OnBeforeTableModify();

			if (!CanModify)
			{
				throw new InvalidOperationException(@"E3185-20: catalog group modification not allowed.");
			}
		}

		public void Initialize()
		{
			QueueEvent(new InitializeEvent()).WaitAndValidate();
		}

		public override void Refresh()
		{
			QueueEvent(new RefreshEvent()).WaitAndValidate();
		}

		public override GroupMemberCollection GetMembers(object argument = null)
		{
			// The base collection is taken as built, and only the catalog details are filled in on
			// top.
			GroupMemberCollection result = base.GetMembers(argument);

			result.CatalogURI = Catalog.URI;
			result.Owner = Owner;
			result.Label = Label;

			return result;
		}

		public void CommitChanges()
		{
			QueueEvent(new CommitChangesEvent()).WaitAndValidate();
		}
		#endregion
	}
}
