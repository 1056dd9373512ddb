/*
 * Pairs start and end byte arrays; the one-array constructor points both fields at the same array.
 */
namespace QUASADEX.Commands {
    public class BinaryIdentifierRange {
        public byte[] Start;
        public byte[] End;
        public BinaryIdentifierRange() { }
        public BinaryIdentifierRange(byte[] twoside) {
            Start = End = twoside;
        }
    }
}
