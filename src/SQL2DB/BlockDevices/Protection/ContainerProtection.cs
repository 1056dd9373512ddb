using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Common;

using Security.P4363;

using SQL2DB.BlockDevices.Serialization;

namespace SQL2DB.BlockDevices.Protection;

/// <summary>
/// The key of a protected container and the key headers that carry it, one per key identifier.
/// Loading opens the key from the first header whose credential the protection service knows.
/// </summary>
internal class ContainerProtection
{
	internal class Entry
	{
		public Entry(ProtectionKeyHeader header) { Header = header; }
		public ProtectionKeyHeader Header { get; set; }
	}

	private readonly List<Entry> _entries = new List<Entry>();
	private string _method;
	private IDatabaseKeyHandle _key;

	public ContainerProtection(string method)
	{
		_method = method;
	}

	public bool IsEnabled => null != _key;

	public IEnumerable<Entry> Entries => _entries;

	private IDatabaseProtectionService Service => ProtectionManager.Instance.GetService(_method ?? throw new InvalidOperationException("E4245-10: protection method required."));

	/// <summary>
	/// Adds the key identifier of the parameters; the first one also creates the container key.
	/// True means the data written so far must be rewritten to be protected.
	/// </summary>
	public bool Add(ProtectionParameters p)
	{
		bool created = false;
		_method = _method ?? p.Method;
		if (null == _key)
		{
			_key = Service.CreateKey();
			created = true;
		}
		if (false == _entries.Any(e => e.Header.KeyIdentifier == p.KeyIdentifier))
		{
			_entries.Add(new Entry(CreateKeyHeader(p.KeyIdentifier)));
		}
		return created;
	}

	public void Add(ProtectionKeyHeader key)
	{
		_method = _method ?? key.Method;
		_entries.Add(new Entry(key));
	}

	/// <summary>
	/// Stage 0 is the plain verification header: it opens the key. Stage 1 is read through the
	/// protected stream and must give the same checksum.
	/// </summary>
	public void Add(ProtectionVerificationHeader vf, int stage)
	{
		if (0 == stage)
		{
			_key = OpenKey();
		}
		if (null == _key || vf.Checksum != _key.Checksum)
		{
			throw new InvalidDataException("E4248-08: BDCS container key verification failed (stage " + stage + ").");
		}
	}

	public ProtectedFileStream OpenStream(FileStream file)
	{
		return new ProtectedFileStream(file, _key ?? throw new InvalidOperationException("E4248-09: container key required."));
	}

	public ProtectionVerificationHeader CreateVerificationHeader(int stage)
	{
		return new ProtectionVerificationHeader(stage, _key.Checksum);
	}

	/// <summary>
	/// Encrypts the container key again for every key identifier.
	/// </summary>
	public void GenerateCryptograms()
	{
		if (IsEnabled)
		{
			foreach (var e in _entries)
			{
				e.Header = CreateKeyHeader(e.Header.KeyIdentifier);
			}
		}
	}

	private ProtectionKeyHeader CreateKeyHeader(string kid)
	{
		return new ProtectionKeyHeader(_method, kid, Service.GenerateKeyCryptogram(_key, kid));
	}

	private IDatabaseKeyHandle OpenKey()
	{
		foreach (var e in _entries)
		{
			var kid = e.Header.KeyIdentifier;
			if (null != Service.LookupCredential(kid))
			{
				return Service.OpenKeyCryptogram(kid, e.Header.Cryptogram);
			}
		}
		throw new InvalidDataException("E4248-10: no credential for the " + _entries.Count + " key(s) of the BDCS container " + (_method ?? "").Quote() + ".");
	}
}
