/*
 * One notification, with its source, content, intents, and both its write time and its receive
 * time.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;
using System;
using Common;

namespace QUASADEX.Commands.Session
{
	public class SessionNotifyItem
	{
		public object Source;

		public DateTime WriteTime;

		public DateTime ReceiveTime;

		public object Content;

		public StereoType[] Intents;
	}
}
