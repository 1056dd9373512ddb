/*
 * Chooses and creates the action object that handles a WebDAV request's HTTP method. A static
 * table, built once from DAVActionTypeSet, maps names like 'PROPFIND' to types named DAV_PROPFIND.
 * Each selector instance can register its own types, which take precedence over that table.
 * SelectAction upper-cases the request method, looks it up and instantiates the type with the
 * DAVContext as constructor argument, throwing a 403 DAVException when nothing matches.
 */
using System;
using System.Collections.Generic;

using Communication.Interfaces;
using Communication.Server.DAV.Abstract;

using Common;

namespace Communication.Server.DAV.Factory
{
    #region DAVActionSelector

    public class DAVActionSelector : IDAVActionSelector
    {
        #region LifeCycle

        public DAVActionSelector()
        {
            _actionmap = new Dictionary<string, Type>();
        }

        #endregion

        #region Access

        /// <summary>
        /// Register an action to handle a given method in this context.
        /// </summary>
        public void RegisterAction<T>(string method)
        {
            method = method.ToUpper();
            // Replaces any earlier registration for the same method.
            _actionmap[method] = typeof(T);
        }

        /// <summary>
        /// Create IDAVAction, located via Context.Request.HttpMethod.
        /// </summary>
        public IDAVAction SelectAction(DAVContext davc)
        {
            string h_method = davc.Context.Request.HttpMethod.ToUpper();

            DAVAction result;
            Type actionType = SelectActionType(h_method, davc);
            if (actionType != null)
                result = this.CreateAction(actionType, davc);

            else throw new DAVException(403, "E4340-02: method " + h_method.Quote() + " was not supported.");

            return result;
        }

        public static IEnumerable<string> GetSupportedActions()
        {
            // Lists only the static defaults, not methods added through RegisterAction.
            return _defaultactionmap.Keys;
        }

        #endregion

        #region Support 

        /// <summary>
        /// Dynamic dispatch locator for a given HTTP method.
        /// </summary>
        protected virtual Type SelectActionType(string method, DAVContext davc)
        {
            Type result;
            if (!_actionmap.TryGetValue(method, out result))
            {
                _defaultactionmap.TryGetValue(method, out result);
            }
            return result;
        }

        private DAVAction CreateAction(Type type, DAVContext davc)
        {
            // The type needs a public constructor taking a DAVContext and must derive from
            // DAVAction, or the creation or the cast throws.
            return (DAVAction)Activator.CreateInstance(type, davc);
        }

        #endregion

        #region Fields

        readonly Dictionary<string, Type> _actionmap;
        static readonly Dictionary<string, Type> _defaultactionmap;

        #endregion

        #region Init

        static DAVActionSelector()
        {
            _defaultactionmap = new Dictionary<string, Type>();
            foreach (var type in (new DAVActionTypeSet()).GetTypes())
            {
                if (type.Name.StartsWith("DAV_"))
                {
                    // Strips the 'DAV_' prefix and upper-cases the rest, e.g. DAV_Propfind becomes
                    // 'PROPFIND'; Add throws if two types map to the same name.
                    _defaultactionmap.Add(type.Name.Substring(4).ToUpper(), type);
                }
                else
                {
                    // Types without the prefix are logged and left out of the table.
                    Common.Log.Warning("[{0}] bad typename [{1}], expected 'DAV_' prefix.", typeof(DAVActionSelector).Name, type.Name);
                }
            }
        }

        #endregion

    }

    #endregion
}
