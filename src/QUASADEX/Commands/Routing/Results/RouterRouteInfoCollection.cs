using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Routing.Results
	{
	/// <summary>
	/// Represents information about active or idle routing sessions.
	/// </summary>
	public class RouterRouteInfoCollection : IRecordSource
		{
		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the RouterRouteInfoCollection class.
		/// </summary>
		public RouterRouteInfoCollection()
			{
			// Infos has no initializer, so without this assignment it would be null.
			Infos = new List<RouterRouteInfo>();
			}

		/// <summary>
		/// Initializes a new instance of the RouterRouteInfoCollection class.
		/// </summary>
		/// <param name="infos">An enumeration of RouterRouteInfo objects.</param>
		public RouterRouteInfoCollection(IEnumerable<RouterRouteInfo> infos)
			{
			// Copies the sequence with ToList; a null infos throws ArgumentNullException.
			Infos = infos.ToList();
			}

		#endregion Public Constructors

		#region Public Fields

		/// <summary>
		/// Accesses the list of route records.
		/// </summary>
		public List<RouterRouteInfo> Infos;

		#endregion Public Fields

		#region Public Methods

		/// <summary>
		/// Gets the type public field type of this record source.
		/// </summary>
		public Type GetRecordType()
			{
			// The type is fixed even when Infos is empty.
			return typeof(RouterRouteInfo);
			}

		/// <summary>
		/// Gets the list of records from the source.
		/// </summary>
		public IEnumerable<object> GetRecords()
			{
			// Returns the stored list itself, not a copy.
			return Infos;
			}

		#endregion Public Methods
		}
	}
