/*
 * Yields password bytes by invoking the caller's delegate on each GetPassword call, without
 * caching the result.
 */
using System;
using Security.Interfaces;

namespace Security.Handles
{
	public class PlainTextPasswordKeyHandle : IPasswordKeyHandle
	{
		private readonly Func<byte[]> _method;
		

		public PlainTextPasswordKeyHandle(Func<byte[]> method)
		{
			_method = method;
		}

		public byte[] GetPassword()
		{
			return _method.Invoke();
		}
	}
}
