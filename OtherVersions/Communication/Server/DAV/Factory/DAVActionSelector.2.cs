/*
 * Maps request method names to action types in one static table and builds a new action for each
 * request by reflection. An action type must be registered before SelectAction is called for its
 * method. The same table supplies the Allow list that OPTIONS reports.
 */
using System;

using Communication.Interfaces;

using System.Collections.Generic;
using Common;
using Communication;
using Communication.Session;
using System.Linq;
using Communication.Server.DAV.Data;
using Communication.Interfaces.DAV;
using Communication.Server.DAV.Tokens;

using Timeout = System.Net.Mime.TransferMode;
using method = System.String;

namespace Communication.Server.DAV.Factory
{
	public class DAVActionSelector : IDAVActionSelector
	{
		/// <summary>
		/// Static, so a registration made through any selector instance is visible to every
		/// instance and lasts for the whole process.
		/// </summary>
		private static Dictionary<string, Type> _selector = new Dictionary<string, Type>();
		
		// create a new action for the request method

		public IDAVAction SelectAction(DAVContext davc)
		{
            // The indexer throws KeyNotFoundException for an unregistered method. The registered
            // type needs a public constructor taking a DAVContext, otherwise GetConstructor
            // returns null.
            var ctor = _selector[davc.Method.Encapsulate()].GetConstructor(new Type[] { typeof(DAVContext) });

			return (IDAVAction) ctor.Invoke(new object[] { davc });
		}

		public void RegisterAction<T>(string method)
		{
			// Registering the same method again replaces the earlier type.
			_selector[method.Encapsulate()] = typeof(T);
		}

        public static string[] GetSupportedActions()
        {
            // Returns the keys as stored, in their encapsulated form.
            return _selector.Keys.ToArray();
        }
	}
}
