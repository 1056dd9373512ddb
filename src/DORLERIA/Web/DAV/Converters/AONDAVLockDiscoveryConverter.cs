/*
 * Builds a DAV prop document whose lockdiscovery element holds one activelock entry per lock
 * handle, each giving lock type, scope, owner and token.
 */
using System;
using System.Xml;
using System.Collections.Generic ;

using DORLERIA.Collections ;

using Communication.Server.HTTP;
using Communication.Server.DAV;

namespace DORLERIA.Web.DAV.Converters {
	internal
	class AONDAVLockDiscoveryConverter {

		public static
		DAVXmlDocument Convert(IEnumerable<ILockHandle> lockhandles) {

			DAVXmlDocument
				result = new DAVXmlDocument() ;
			XmlElement
				prop = result.Initialize("prop") ;
			XmlElement
				ld = result.CreateDAVElement(prop, "lockdiscovery") ;
			// An empty sequence still gives a lockdiscovery element, with no children.
			foreach (ILockHandle lh in lockhandles) {
				EmitActiveLock(result, ld, lh) ;
			}
			return result ;
		}

		private	static
		void EmitActiveLock(DAVXmlDocument result, XmlElement ld, ILockHandle lh) {

			XmlElement
				work ;
			work = result.CreateDAVElement(ld, "activelock") ;
			result.CreateDAVElement(work, "locktype", populate: (e)=>result.CreateDAVElement(e,"write")) ;
			// Scope is exclusive when IsExclusive is true and shared otherwise; the lock type is
			// always write.
			result.CreateDAVElement(work, "lockscope", populate: (e)=>result.CreateDAVElement(e,lh.IsExclusive? "exclusive": "shared")) ;
			result.CreateDAVElement(work, "owner"    , populate: (e)=>result.CreateDAVElement(e,"href", lh.Owner)) ;
			result.CreateDAVElement(work, "locktoken", populate: (e)=>result.CreateDAVElement(e,"href", lh.Token)) ;
		}
	}
}
