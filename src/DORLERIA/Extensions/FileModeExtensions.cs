/*
 * Tells whether opening with a FileMode can create the file: CreateNew, Create, OpenOrCreate and
 * Append can; Open and Truncate cannot.
 */
namespace DORLERIA.Extensions
{
  using System.IO;

  public static class FileModeExtensions
  {
    public static bool ShouldCreateNewFile(this FileMode mode)
    {
      switch (mode)
      {
        case FileMode.CreateNew:
        case FileMode.Create:
        case FileMode.OpenOrCreate:
        case FileMode.Append:
          return true;

        default:

          return false;
      }
    }
  }
}
