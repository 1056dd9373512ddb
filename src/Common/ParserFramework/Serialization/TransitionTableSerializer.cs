/*
 * Turns a parse table into a byte array and back. Serialize writes an 8-byte magic, two 4-byte
 * header ints, the table's type reference, its four state numbers and then every parsing state
 * with its transitions into Body, while all text goes into a separate Strings stream, deduplicated
 * through _stringmap. The strings are appended after the body, and their start offset is patched
 * into the header. Deserialize reads the same layout into PersistedTransitionTable,
 * PersistedParsingState and PersistedTransition objects, seeking into the strings section for each
 * string reference. Body, Strings and _stringmap are per-call state, so one instance must not run
 * two calls at once.
 */
using Common.ParserFramework.Abstract;
using Common.ParserFramework.Parsing;
using Common.ParserFramework.Persisted;
using Common.ParserFramework.Syntax;
using Common.ParserFramework.Syntax.Prefixes;
using Common.Tokenization;
using Common.Tokens;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Common.ParserFramework.Serialization;

#region using

#endregion

class TransitionTableSerializer
{
	/// <summary>
	/// Maps each text already written to its offset within Strings, so repeated texts share one
	/// copy.
	/// </summary>
	Dictionary<string, long> _stringmap;

	/// <summary>
	/// Eight ASCII characters, so its UTF-8 form fills exactly the 8 bytes ReadMagic reads back.
	/// </summary>
	protected const string Magic = "magic7sp";
	protected MemoryStream Body { get; private set; } 
	protected MemoryStream Strings { get; private set; }

	/// <summary>
	/// Where the strings section starts in the buffer being read; every string reference is an
	/// offset relative to it.
	/// </summary>
	protected long StringsOffset { get; private set; }

	public override string ToString() => GetType().Name;

	void Trace(string message) => Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();

	public byte[] Serialize(Type type, ITable table)
	{
		byte[] result;

		// Only tables that also implement ITableData expose the data written here; anything else
		// is rejected.
		if (table is ITableData tabledata)
		{
			Body = new MemoryStream();
			Strings = new MemoryStream();
			_stringmap = new();
			try
			{
				// Header: magic at bytes 0-7, then two 4-byte zero ints; the first is overwritten
				// with the strings offset once the body is complete, and the second is skipped on
				// read.
				Body.Write(Magic.ToUTF8());
				Body.Write(BitConverter.GetBytes(0));
				Body.Write(BitConverter.GetBytes(0));

				WriteTypeReference(type);
				Body.WriteVarInteger(tabledata.Initial);
				Body.WriteVarInteger(tabledata.Final);
				Body.WriteVarInteger(tabledata.Start);
				Body.WriteVarInteger(tabledata.Stop);

				Body.WriteVarInteger(tabledata.ParsingStates.Length);

				// Per state: transition count, a 0/1 default flag, the transitions, then the
				// default transition if present. Index is not written; reading uses the position
				// in this list.
				foreach (var state in tabledata.ParsingStates)
				{
					Body.WriteVarInteger(state.Transitions.Count());
					Body.WriteVarInteger(null == state.DefaultTransition ? 0 : 1);

					foreach (var t in state.Transitions)
					{
						WriteTransition(t);
					}
					if (null != state.DefaultTransition)
					{
						WriteTransition(state.DefaultTransition);
					}
				}

				// The body length here is where Strings will begin. Strings is rewound so CopyTo
				// copies it from its start, then the offset is written at byte 8, just after the
				// magic. Example: a 300-byte body puts the strings at 300, so a reference of 12
				// points to byte 312.
				var sp = Body.Length;
				Strings.Position = 0;
				Strings.CopyTo(Body);
				Body.Position = 8;
				Body.Write(BitConverter.GetBytes((int)sp));

				result = Body.ToArray();
			}
			finally
			{
				// This cleanup runs even when writing throws, so the next call starts with fresh
				// streams and map.
				Strings.Dispose();
				Strings = null;
				Body.Dispose();
				Body = null;
				_stringmap = null;
			}
		} else
		{
			throw new ArgumentException("E3349-02: table serializer argument [" + table + "] was not accepted.");
		}

		return result;
	}

	public ITable Deserialize(byte[] buffer)
	{
		Body = new MemoryStream(buffer);

		Type type;
		PersistedTransitionTable table;

		try
		{
			ReadMagic();

			// Bytes 8-11 hold the strings offset; bytes 12-15 are read and discarded.
			StringsOffset = BitConverter.ToInt32(Body.ReadBuffer(4), 0);
			_ = Body.ReadBuffer(4);

			// Fields must be read in the order Serialize wrote them: type, Initial, Final, Start,
			// Stop, then the state count.
			type = ReadTypeReference();
			table = new PersistedTransitionTable(type)
			{
				Initial = Body.ReadVarInt32(),
				Final = Body.ReadVarInt32(),
				Start = Body.ReadVarInt32(),
				Stop = Body.ReadVarInt32()
			};
			PersistedParsingState[] states;
			int statecount = Body.ReadVarInt32();
			states = new PersistedParsingState[statecount];
			for (var si = 0; si < statecount; si++)
			{
				int transitioncount;
				bool hasdefault;

				ITransition defaulttransition = null;

				transitioncount = Body.ReadVarInt32();
				hasdefault = 0 != Body.ReadVarInt32();

				var transitions = new ITransition[transitioncount];
				for (var ti = 0; ti < transitioncount; ti++)
				{
					transitions[ti] = ReadTransition();
				}
				if (hasdefault)
				{
					defaulttransition = ReadTransition();
				}

				// A state's Index is its position in the stream.
				states[si] = new PersistedParsingState(si, transitions, defaulttransition);
			}
			table.States = states;
		} finally
		{
			Body.Dispose();
			Body = null;
		}

		return table;
	}

	void ReadMagic()
	{
		var format = Encoding.UTF8.GetString(Body.ReadBuffer(8));
		if (format != Magic)
		{
			throw new ArgumentException("E3349-01: magic mismatch.");
		}
	}

	void WriteStringReference(string text)
	{
		// The first use of a text appends it to Strings and remembers its offset; later uses write
		// only that offset.
		if (!_stringmap.TryGetValue(text, out var sp))
		{
			sp = Strings.Position;
			Strings.WriteString(text);
			_stringmap.Add(text, sp);
		}

		Body.WriteVarInteger(sp);
	}

	string ReadStringReference()
	{
		string result;
		// Saves the body position, jumps to the string and restores the position in finally, so
		// the caller goes on with the next field even if reading the string fails.
		var sp = Body.ReadVarInteger();
		var bp = Body.Position;
		try
		{
			Body.Position = StringsOffset + sp;
			result = Body.ReadString();
		} finally
		{
			Body.Position = bp;
		}

		return result;
	}

	void WriteTypeReference(Type type)
	{
		// A type is stored as one string, its full name and assembly name joined by
		// ToSeparatorList, which TypeCacheBase.GetType resolves on read.
		WriteStringReference((new[]
		{
			type.FullName,
			type.Assembly.GetName().Name
		}).ToSeparatorList());
	}

	void WriteTypeReferences(TypeCollection types)
	{
		// Count first, so ReadTypeReferences knows how many references follow.
		Body.WriteVarInteger(types.Count);
		foreach (var type in types)
		{
			WriteTypeReference(type);
		}
	}

	Type ReadTypeReference()
	{
		return TypeCacheBase.GetType(ReadStringReference());
	}

	TypeCollection ReadTypeReferences()
	{
		var count = Body.ReadVarInt32();

		var types = new Type[count];
		for (var i = 0; i < count; i++)
		{
			types[i] = ReadTypeReference();
		}

		return new TypeCollection(types);
	}

	void WriteTransition(ITransition t)
	{
		var kind = t.GetKind();
		// Layout: kind, rule, then a payload chosen by the head's type. ReadTransition chooses how
		// to read that payload by kind, so the two must agree. A head of none of these types that
		// is also not a Prefix writes no payload.
		Body.WriteVarInteger((int)kind);

		WriteRule(t.Rule);

		if (t.Head is TerminalPrefix tp0)
		{
			// The token class is stored as a TokenKind number, plus a 0/1 flag for the optional
			// text value.
			Body.WriteVarInteger((int)TokenKindFactory.GetTokenKind(tp0.Predicate));
			Body.WriteVarInteger(null == tp0.Value ? 0 : 1);
			if (null != tp0.Value)
			{
				WriteStringReference(tp0.Value);
			}
		} else if (t.Head is ExternalPrefix tp1)
		{
			WriteTypeReference(tp1.ClassType);
		} else if (t.Head is DispatcherPrefix tpd)
		{
			WriteTypeReferences(tpd.PredicateTypes);
		} else if (t.Head is Prefix p)
		{
			Trace("TODO: prefix [" + p.GetType().Name + "]");
			throw new NotSupportedException("TODO: prefix [" + p.GetType().Name + "]");
		}
	}

	ITransition ReadTransition()
	{
		PersistedTransition result;
		var kind = (TransitionKind)Body.ReadVarInt32();
		var rule = ReadRule();

		switch (kind)
		{
		case TransitionKind.All:
			result = new(kind, rule);
			break;
		case TransitionKind.Terminal:
			// Reads back exactly what the TerminalPrefix branch of WriteTransition wrote.
			var tokenkind = (TokenKind)(int)Body.ReadVarInteger();
			var haskind = 0 != Body.ReadVarInteger();
			string kindvalue = null;
			if (haskind)
			{
				kindvalue = ReadStringReference();
			}
			result = new(kind, rule, tokenkind, kindvalue);
			break;
		case TransitionKind.NonTerminal:
			var type = ReadTypeReference();
			result = new(kind, rule, type);
			break;
		case TransitionKind.Dispatch:
			var types = ReadTypeReferences();
			result = new(kind, rule, types);
			break;
		default:
			throw new NotSupportedException("E3348-05: transition kind " + kind + " was not supported.");
		}

		return result;
	}

	#region Transition Rules

	void WriteRule(IProductionRule rule)
	{
		// Eight flags are packed into one integer, and the first one written ends up in the
		// highest bit. Example: Eat and SNext set and all others clear give binary 11000000, which
		// is 192.
		long flags = 0;

		WriteFlag(ref flags, rule.Eat);
		WriteFlag(ref flags, 0 <= rule.SNext);
		WriteFlag(ref flags, 0 <= rule.SPush);
		WriteFlag(ref flags, 0 < rule.PopCount);
		WriteFlag(ref flags, rule.IsCreate);
		WriteFlag(ref flags, rule.IsEmpty);
		var hasactions = rule.Actions?.Any() == true;
		WriteFlag(ref flags, hasactions);
		WriteFlag(ref flags, null != rule.SyntaxType);

		// Popping is recorded by a single bit, so a pop count above 1 can't be stored and is
		// rejected.
		if (1 < rule.PopCount) throw new InvalidOperationException("E3348-11: popcount < 2");
		Body.WriteVarInteger(flags);

		// Optional values follow the flags only when their flag is set; a negative SNext or SPush
		// is left out and read back as -1.
		if (0 <= rule.SNext)
		{
			Body.WriteVarInteger(rule.SNext);
		}
		if (0 <= rule.SPush)
		{
			Body.WriteVarInteger(rule.SPush);
		}
		if (hasactions)
		{
			Body.WriteVarInteger(rule.Actions.Count());
			foreach (var action in rule.Actions)
			{
				// Each action is stored as its tokens joined with spaces and is re-tokenized by
				// XXAction on read.
				WriteStringReference(action.Tokens.ToSeparatorList(" "));
			}
		}
		if (null != rule.SyntaxType)
		{
			WriteTypeReferences(rule.SyntaxType);
		}
	}
	IProductionRule ReadRule()
	{
		// Flags come off the lowest bit first, so they are read in reverse of WriteRule's order:
		// SyntaxType, actions, empty, create, pop, SPush, SNext, Eat. With 192 the six low bits
		// are clear, and SNext and Eat are set.
		var flags = Body.ReadVarInteger();

		var snext = -1;
		var spush = -1;
		RuleAction[] actions = null;
		TypeCollection types = null;
		var hastypes = ReadFlag(ref flags);
		var hasactions = ReadFlag(ref flags);
		var hasempty = ReadFlag(ref flags);
		var iscreate = ReadFlag(ref flags);
		var hasPop = ReadFlag(ref flags);
		var hasspush = ReadFlag(ref flags);
		var hassnext = ReadFlag(ref flags);
		var eat = ReadFlag(ref flags);
		// The values themselves follow in the order they were written.
		if (hassnext)
		{
			snext = Body.ReadVarInt32();
		}
		if (hasspush)
		{
			spush = Body.ReadVarInt32();
		}
		if (hasactions)
		{
			var actioncount = Body.ReadVarInt32();
			actions = new RuleAction[actioncount];
			for (var i = 0; i < actioncount; i++)
			{
				actions[i] = new XXAction(ReadStringReference());
			}
		}
		if (hastypes)
		{
			types = ReadTypeReferences();
		}

		return new DeserializedProductionRule(eat, hasPop, hasempty, iscreate, snext, spush, actions, types);
	}

	/// <summary>
	/// Holds a rule as read back; PopCount is only ever 0 or 1, and missing actions become an empty
	/// list.
	/// </summary>
	class DeserializedProductionRule : BaseProductionRule
	{
		public override bool Eat { get; }
		public override int SNext { get; }
		public override int SPush { get; }
		public override int PopCount { get; }
		public override bool IsEmpty { get; }
		public override IEnumerable<RuleAction> Actions { get; }
		public override TypeCollection SyntaxType { get; }
		public override bool IsCreate { get; }

		public DeserializedProductionRule(bool eat, bool pop, bool empty, bool create, int snext, int spush, RuleAction[] actions, TypeCollection types)
		{
			Eat = eat;
			PopCount = pop ? 1 : 0;
			IsEmpty = empty;
			IsCreate = create;
			SNext = snext;
			SPush = spush;
			Actions = actions ?? [];
			SyntaxType = types;
		}
	}

	void WriteFlag(ref long flags, bool value)
	{
		flags = (flags << 1) | (value ? 1 : 0);
	}

	/// <summary>
	/// Takes the lowest bit and shifts it off, undoing WriteFlag calls from the last one written
	/// backward.
	/// </summary>
	bool ReadFlag(ref long flags)
	{
		var result = (flags & 1) != 0;
		flags >>= 1;
		return result;
	}

	/// <summary>
	/// Rebuilds an action by tokenizing its stored text, leaving out any FileDelimiter tokens the
	/// reader produces.
	/// </summary>
	class XXAction(string text) : RuleAction(ParseText(text))
	{
		static IEnumerable<Token> ParseText(string text)
		{
			var result =
				new TokenReader().Read(text)
				.Where(t => !(t is FileDelimiter))
				.ToList();
			return result;
		}
	}
	#endregion

}
