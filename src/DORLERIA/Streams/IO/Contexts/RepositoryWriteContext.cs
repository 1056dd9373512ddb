/*
 * An I/O context that holds options for writing: whether a segment map is used, and the
 * fragmentation settings. It never has a parent context. Fragmentation stays null until a caller
 * assigns it.
 */
using System;
using Common;
using Convert = System.Convert;
using DORLERIA;
using DORLERIA.Streams;
using DORLERIA.Streams.Data;
using DORLERIA.Diagnostics;

namespace DORLERIA.Streams.IO.Contexts
    {
	/// <summary>
	/// RepositoryWriteContext
	/// </summary>

	public class RepositoryWriteContext : IoContext
		{		
		#region Public construction

		public RepositoryWriteContext
                (
                string label          = null,
                bool   usesegmentmap  = false
                ) : 
                base(label, null)
			{
            UseSegmentMap = usesegmentmap;
			}

		#endregion
        #region Public attributes

        public bool UseSegmentMap { get; set; }

        public FragmentationParameters Fragmentation { get; set; }

		#endregion
		}
	}
