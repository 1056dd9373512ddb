/*
 * Maps bits to +1 or -1, least-significant bit first; a negative numbits uses every bit, and
 * positions past the input stay 0. Example: byte 0x05 with numbits 3 gives [1, -1, 1].
 */
namespace Cube.Extensions {
  public static class BitsExtension {
    public static int[] ToSymmetricIntegerBits(this byte[] bytes, int numbits) {
      var len = bytes.Length;
      if (numbits < 0) numbits = 8 * len;
      var rs = new int[numbits];
      for (var i = 0; i < len; i++) {
        var b = bytes[i];
        var x = 0;
        for (var j = 0; j < 8; j++) {
          x = 8 * i + j;
          if (!(x < numbits)) break;
          var v = ((b >> j) & 1) != 0 ? 1 : -1;
          rs[x] = v;
        }
        if (!(x < numbits)) break;
      }
      return rs;
    }
  }
}
