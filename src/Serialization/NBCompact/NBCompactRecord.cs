/*
 * Base for serializable records, whose Tag is written before their fields; the two table types
 * carry the ids 0x01 and 0x02.
 */
namespace Serialization.NBCompact
{
    public abstract class NBCompactRecord
    {
        public abstract int Tag { get; }
    }

    class NBCompactDigestTable : NBCompactRecord
    {
        public byte[] Data;

        public override int Tag => 0x1;
    }

    class NBCompactStringTable : NBCompactRecord
    {
        public byte[] Data;

        public override int Tag => 0x2;
    }
}
