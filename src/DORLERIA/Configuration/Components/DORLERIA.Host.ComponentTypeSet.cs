/*
 * Keeps a private static array listing the DAV web server and response formatter types.
 */
using System;

using DORLERIA.Web.DAV;

namespace DORLERIA.Configuration.Components {

	internal
	class DORLERIA_HOST_ComponentTypeSet {
		private static readonly Type[]	_types = new Type[] {
			typeof(AONDAVWebServer),
			typeof(AONDAVResponseFormatter),
		};
	}
}
