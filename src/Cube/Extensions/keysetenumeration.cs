/*
 * Exposes a provider's keys for one address as a lazily paged sequence. Each enumerator asks the
 * bulk provider for a block of keys, yields each D, then requests the next block from the last key
 * yielded. It stops for good once a block comes back empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cube.Interface;
using Cube.Interface.Bulk;

namespace Cube.Extensions {
  /// <summary>
  /// Test extension
  /// </summary>
  public static class KeySetEnumeration {

    private class Enumerator : IEnumerator<byte[]> {
      private readonly IProviderBulk _p;
      private readonly byte[] _lna;
      private IEnumerator<byte[]> _it;
      private byte[] _current;
      private bool _eof;

      public byte[] Current => _current;

      object IEnumerator.Current => _current;

      public Enumerator(IProviderBulk provider, byte[] lna) {
        _p = provider;
        _lna = lna;
      }

      public void Dispose() {
      }

      public bool MoveNext() {
        if (!_eof) {
          while (true) {
            if (_it != null) {
              if (_it.MoveNext()) {
                _current = _it.Current;
                break;
              } else {
                _it = null;
              }
            } else {
              _it = FetchNextBlock();
              if (_it == null) break;
            }
          }
          // Once a fetch returns no keys, _eof stays set, so later MoveNext calls return false
          // without calling the provider.
          _eof = _it == null;
        }
        return !_eof;
      }

      public void Reset() {
        _current = null;
        _eof = false;
      }

      private IEnumerator<byte[]> FetchNextBlock() {
        // The last key yielded (null before the first) goes to EnumerateKeys, together with 0 and
        // the address.
        var rs = _p.EnumerateKeys(_current, 0, _lna);
        if (rs.Keys.Any()) {
          return rs.Keys.Select(e => e.D).GetEnumerator();
        } else {
          return null;
        }
      }
    }

    private class Enumerable : IEnumerable<byte[]> {
      private readonly IProviderBulk _provider;
      private readonly byte[] _lna;

      public Enumerable(IProviderBulk provider, byte[] lna) {
        _provider = provider;
        _lna = lna;
      }

      public IEnumerator<byte[]> GetEnumerator() {
        return new Enumerator(_provider, _lna);
      }

      IEnumerator IEnumerable.GetEnumerator() {
        return new Enumerator(_provider, _lna);
      }
    }

    /// <summary>
    /// Return enumeration of keys
    /// </summary>
    public static IEnumerable<byte[]> EnumerateKeys(this IProvider provider, byte[] lna) {
      // The cast throws InvalidCastException when the provider is not an IProviderBulk; no keys
      // are fetched until enumeration begins.
      return new Enumerable((IProviderBulk)provider, lna);
    }
  }
}
