/*
 * Holds a fixed type array whose single entry is the named-pipe provider.
 */
using System;

using MIF.Provider;

namespace MIF.Configuration
	{
	class MIF_ProviderComponentTypeSet
		{
		static readonly Type[] _types =
			{
			typeof(MINamedPipeProvider)
			};
		}
	}
