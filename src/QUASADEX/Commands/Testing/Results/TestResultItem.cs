/*
 * Tabular result row: most fields carry a SerializationSyntax tag from 1 to 14 plus column display
 * attributes. ID and ResultCount carry column attributes but no serialization tag.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Interfaces;
using Common;
using Cf = QUASADEX;
using Model = QUASADEX.Commands;
using Kf = QUASADEX.Commands.Testing;
using Ks = QUASADEX.StereoTypes.Testing;
using Kc = QUASADEX.StereoTypes;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Testing.Results
	{
	public class TestResultItem
		{
		[ ColumnDescriptor (null, true, Alignment: "right", Width: "30px") ]
		public int ID;

		[ SerializationSyntax (1) ]
		[ ColumnDescriptor ]
		public string Key;

		[ SerializationSyntax (2) ]
		public string Name;

		[ SerializationSyntax (3) ]
		public string Version;

		[ SerializationSyntax (4) ]
		[ ColumnDescriptor (Sortable: true) ]
		public object ClassType;

		[ SerializationSyntax (5) ]
		[ ColumnDescriptor (Sortable: true) ]
		public string Assembly;

		/// <summary>
		/// Status holds the typed stereotype, while StatusKind further down is a separate string;
		/// nothing here keeps the two consistent.
		/// </summary>
		[ SerializationSyntax (6) ]
		[ ColumnDescriptor (Sortable: true) ]
		public StereoTypes.Testing.TestResultStereoType Status;

		/// <summary>
		/// Created empty with the item so WithBuildTags can append at once.
		/// </summary>
		[ SerializationSyntax (7) ]
		[ ColumnDescriptor (Sortable: true) , HtmlHiddenCell ]
		public List<string> BuildTags = new List<string> ();

		/// <summary>
		/// Appends every given tag after the existing ones, keeping duplicates, and returns this
		/// item for chaining; for example [a] plus [a, b] gives [a, a, b]. A null sequence makes
		/// List.AddRange throw ArgumentNullException.
		/// </summary>
		public TestResultItem WithBuildTags (IEnumerable<string> tags)
			{
			BuildTags.AddRange (tags);
			return this;
			}

		[ SerializationSyntax (8) ]
		[ HtmlHiddenCell ]
		[ ColumnDescriptor ("longdatetime", true, null, false, true) ]
		public DateTime EventTime;

		[ SerializationSyntax (9) ]	
		[ HtmlHiddenCell ]
		public Model.BinaryIdentifier ExamineeIdentifier;

		[ SerializationSyntax (10) ]
		[ ColumnDescriptor (Sortable: true) ]
		public double Duration;

		[ SerializationSyntax (11) ]
		[ ColumnDescriptor (Sortable: true) ]
		public object Log;

		[ SerializationSyntax (12) ]
		public string Kind;

		[ SerializationSyntax ( 13 ) ]
		[ ColumnDescriptor ("test-status", true, Width: "100px") ]
		public string StatusKind;

		[ SerializationSyntax ( 14 ) ]
		[ ColumnDescriptor (Sortable: true ) ]
		public string StatusRID;

		[ ColumnDescriptor (null, true, Alignment: "right", Width: "30px") ]
		public int ResultCount;
		}
	}
