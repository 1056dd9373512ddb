/*
 * Contract with one method that accepts any object for writing.
 */
using DORLERIA.Diagnostics;
using System;

namespace DORLERIA.Interfaces
{
	public interface IObjectRepository
	{
		void WriteObject(Object argument);
	}
}
