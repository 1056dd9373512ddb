using System;

namespace Common.Configuration
{
#if EXPORT_API
	public 
#endif
		class COMMON_X509_ComponentTypeSet
	{
		readonly Type[] _types = new Type[] {
			typeof(X509.CommonX509Methods),
			typeof(X509.PublicKeySerializer),
		};
	}
}
