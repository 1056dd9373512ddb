/*
 * Base class that routes every QueryEvent to the subclass's Query override and reports the outcome
 * back on the event.
 */
using DORLERIA.Management.Data;
using MIF;
using MIF.Abstract;
using MIF.Converters;
using System;


namespace DORLERIA.Management.Abstract
{
    /// <summary>
    /// Base class for DORLERIA mi sources
    /// </summary>
    internal abstract class AONMISourceBase : MISourceBase
    {

        protected abstract MIResult Query(MIResult result, MIQueryAnalyzer qa);

        public AONMISourceBase() => AddHandler<QueryEvent>(ProcessQuery);

        void ProcessQuery(QueryEvent e)
        {
            Exception error = null;

            var query   = e.Parameters;
            var qa      = new MIQueryAnalyzer(query);
            var result  = new MIResult();

            // If Query throws, the exception is captured instead of propagated. e.Result then
            // holds the empty MIResult created above, and Complete receives the error.
            try
            {
                result  = Query(result, qa);
            }
            catch(Exception error2) { error = error2; }

            e.Result    = result;
            e.Complete(error);

        }
       
    }
}
