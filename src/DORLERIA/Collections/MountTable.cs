/*
 * Holds mount records keyed by normalized mount path, together with an ordered list of items that
 * mirrors the table file: comment strings and live records. Each record's Sequence is its index in
 * that list, so inserts and removals replace or comment out an item in place, and Lines reproduces
 * the file in its original order.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

using DORLERIA.FileSystems;
using DORLERIA.Collections.Data;
using DORLERIA.Serialization;
using DORLERIA.Publications;
using DORLERIA.Validation;

using Common;
using Common.Collections;

namespace DORLERIA.Collections
{
	public class MountTable
	{
		readonly Dictionary<string,MountTableRecord> _table;
		/// <summary>
		/// Items are either strings, emitted as they are, or records, which are encoded afresh each
		/// time the lines are produced.
		/// </summary>
		readonly List<object> _sequence;

		/// <summary>
		/// Counts live records only, not comment lines.
		/// </summary>
		public int Count => _table.Count;

		public IEnumerable<MountTableRecord> Records => GetRecords();

		internal IEnumerable<string> Lines => GetLines();

		protected virtual bool KeepSuperseeded => false;

		public MountTable() { _table=new Dictionary<string,MountTableRecord>(); _sequence=new List<object>(); }

		public MountTable(IEnumerable<MountTableRecord> records):this() { foreach (var r in records) { Insert(r); } }

		public void Insert(MountTableRecord record)
		{
			// Sequence is later assigned on the object returned by Clone, not on the caller's
			// argument.
			record=record.Clone();
			var mountpath=ValidateMountPath(record.MountPath);
			CollectionUriValidator.ValidateCollectionURI(record.CollectionURI,false);
			lock (_table)
				{
				// With the default KeepSuperseeded of false, an existing path is overwritten in
				// its slot: inserting A then B at /x leaves B at A's sequence 0. When it is true,
				// slot 0 becomes "# " plus A's encoding and B is appended at 1.
				var supmode=true;
				if (_table.TryGetValue(mountpath,out var supersdeed))
					{
					supmode=KeepSuperseeded;
					}
				if (supmode)
					{
					// Supersede existing record (if any) ...
					if (supersdeed is object) { _sequence[supersdeed.Sequence]="# "+EncodeRecord(supersdeed); }
					// Add new record ...
					record.Sequence=_sequence.Count;
					_sequence.Add(record);
					}
				else
					{
					// Overwrite
					record.Sequence=supersdeed.Sequence;
					_sequence[record.Sequence]=record;
					}
				_table[mountpath]=record;
				}
			}

		public bool Remove(string mountpath)
		{
			var result=false;
			mountpath=ValidateMountPath(mountpath);
			lock (_table)
				{
				if (_table.TryGetValue(mountpath,out var mountrecord))
					{
					_table.Remove(mountpath);
					// The slot stays as a comment line, so the sequence indexes of later records
					// remain valid.
					_sequence[mountrecord.Sequence]="# "+EncodeRecord(mountrecord);
					result=true;
					}
				else { Log.Warning("W4533-09: attempt to remove non-existing mount "+mountpath.Quote()+"."); }
				}
			return result;
			}

		public void LoadComment(string line) { lock (_table) { _sequence.Add(line); } }

		public void LoadRecord(MountTableRecord record) { Insert(record); }

		string EncodeRecord(MountTableRecord record) { return MountTableSerializer.EncodeRecord(record); }

		public static string ValidateMountPath(string argument)
		{
			var items=PathBuilder.Parse(argument).ToArray();
			// Empty or invalid paths throw; a path whose normalized form differs from the argument
			// is accepted, logged with a stack trace and returned normalized.
			if (items.Length==0) { throw new ArgumentException("E4533-07: non-empty mount-path required."); }
			if (!items.All(NameValidation.ValidateFileName)) { throw new ArgumentException("E4533-08: mount-path "+argument.Quote()+" contains invalid characters."); }
			var result=items.ToRootedPath();
			if (result!=argument) { Log.CreateWarning().WithHeader("W4534-03: @ValidateMountPath: argument/result mismatch:").WithFormattedData(new Tuple<string,string>(argument,result)).WithStackTrace().Submit(); }
			return result;
			}

		IEnumerable<MountTableRecord> GetRecords()
		{
			lock (_table) { return _table.Values.ToList(); }
			}

		IEnumerable<string> GetLines()
		{
			var result=new List<string>();
			lock (_table)
				{
				foreach (var item in _sequence)
					{
					// Items of any other type are skipped.
					if (item is string str) { result.Add(str); }
					else if (item is MountTableRecord rec) { result.Add(MountTableSerializer.EncodeRecord(rec)); }
					}
				}
			return result;
			}
		}
	}
