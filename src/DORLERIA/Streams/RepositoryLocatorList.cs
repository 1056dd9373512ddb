/*
 * Keeps an ordered, duplicate-free set of repository locators, by default leaving out the local
 * "." repository. It hands them out either as snapshot copies or one at a time through a shared
 * cursor. Every access to the set and to the cursor takes one lock, but a multi-item add takes
 * that lock once per item rather than once for the whole batch.
 */
namespace DORLERIA.Streams
{
  using DORLERIA.Extensions;
  using Common;
  using Common.Collections;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  public class RepositoryLocatorList :
    IEnumerable<IRepositoryLocator>,
    IRepositoryBindingSource
  {
    private readonly object _syncroot = new object();

    readonly OrderedSet<IRepositoryLocator> _list;

    int _index;

    public RepositoryLocatorList(bool remoteonly = true)
    {
      RemoteOnly = remoteonly;

      _list = new OrderedSet<IRepositoryLocator>();
    }

    /// <summary>
    /// This constructor always sets RemoteOnly, so any local locators in the input are dropped.
    /// </summary>
    public RepositoryLocatorList(IEnumerable<IRepositoryLocator> enumerable)
      : this(true)
    {
      AddRange(enumerable);
    }

    public int Count => _list.Count;

    public IEnumerable<IRepositoryLocator> Locators => GetLocators();

    public IEnumerable<string> Locations => Locators.Select(e => e.Location);

    public bool RemoteOnly { get; }

    public string ToDebugString()
    {
      return GetLocators().Select(r => r.Location).ToSeparatorList();
    }

    public bool Add(IRepositoryLocator locator)
    {
      bool retval = false;

      // Returns false when the locator is local while RemoteOnly is set, or when it is already in
      // the set.
      if (!RemoteOnly || !locator.IsLocalRepository())
      {
        lock (_syncroot)
        {
          retval = _list.Add(locator);
        }
      }

      return retval;
    }

    public void AddRange(IEnumerable<IRepositoryLocator> locators)
    {
      foreach (var repository in locators)
      {
        Add(repository);
      }
    }

    public void Add(RepositoryLocatorList list)
    {
      foreach (var locator in list)
      {
        Add(locator);
      }
    }

    public void Add(IRepositoryBindingSource bs)
    {
      Add(bs.GetRepositories());
    }

    public void Reset()
    {
      lock (_syncroot)
      {
        _index = 0;
      }
    }

    /// <summary>
    /// Returns the locator at the cursor and advances it; after the last one it returns null until
    /// Reset moves the cursor back to zero.
    /// </summary>
    public IRepositoryLocator GetNext()
    {
      var retval = default(IRepositoryLocator);

      lock (_syncroot)
      {
        if (_index < _list.Count)
        {
          retval = _list[_index++];
        }
      }

      return retval;
    }

    /// <summary>
    /// Copies under the lock, so enumeration works on a snapshot and later adds do not change it.
    /// </summary>
    IEnumerable<IRepositoryLocator> GetLocators()
    {
      lock (_syncroot)
      {
        return _list.ToList();
      }
    }

    public IEnumerator<IRepositoryLocator> GetEnumerator() => GetLocators().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetLocators().GetEnumerator();

    RepositoryLocatorList IRepositoryBindingSource.GetRepositories() => this;
  }
}
