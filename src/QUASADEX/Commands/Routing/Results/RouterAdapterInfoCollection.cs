using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Routing.Results
	{
	/// <summary>
	/// Represents information about active or idle routing sessions.
	/// </summary>
	public class RouterAdapterInfoCollection : IRecordSource
		{
		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the RouterAdapterInfoCollection class.
		/// </summary>
		public RouterAdapterInfoCollection()
			{
			// Replaces the field initializer's list with a new empty list, so Infos is never null
			// after this constructor.
			Infos = new List<RouterAdapterInfo>();
			}

		/// <summary>
		/// Initializes a new instance of the RouterAdapterInfoCollection class.
		/// </summary>
		/// <param name="infos">An enumeration of RouterAdapterInfo objects.</param>
		public RouterAdapterInfoCollection(IEnumerable<RouterAdapterInfo> infos)
			{
			// Copies into a new list, so later changes to the source do not show here; a null
			// infos throws.
			Infos = infos.ToList();
			}

		#endregion Public Constructors

		#region Public Fields

		/// <summary>
		/// Accesses the list of adapter records.
		/// </summary>
		public List<RouterAdapterInfo> Infos = new List<RouterAdapterInfo>();

		#endregion Public Fields

		#region Public Methods

		/// <summary>
		/// Gets the type public field type of this record source.
		/// </summary>
		public Type GetRecordType()
			{
			// Reports the element type so record consumers can lay out columns without inspecting
			// records, which matters when the list is empty.
			return typeof(RouterAdapterInfo);
			}

		/// <summary>
		/// Gets the list of records from the source.
		/// </summary>
		public IEnumerable<object> GetRecords()
			{
			// Returns the live list rather than a copy, so callers see later changes.
			return Infos;
			}

		#endregion Public Methods
		}
	}
