/*
 * Declares an empty static factory class in the MIF namespace.
 */
namespace BRIVOTEC.MIF
{
    public static class CubeMifFactory
    {
    }
}
