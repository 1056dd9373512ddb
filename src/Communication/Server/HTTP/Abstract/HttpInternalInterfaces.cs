/*
 * Internal contracts between context, response and write stream: start sending, read header and
 * content through int/exception callbacks, and write content.
 */
using System;

namespace Communication.Server.HTTP.Abstract
{
	internal interface IHttpContextToResponse
	{
		void InitiateSending();
	}

	internal interface IHttpResponseToContext
	{
		void ReadEncodedHeader(byte[] buffer, Action<int, Exception> callback);
		void ReadContent(byte[] buffer, Action<int, Exception> callback);
	}

	internal interface IHttpResponseToWriteStream
	{
		void WriteContent(byte[] buffer, int offset, int count);
	}
}
