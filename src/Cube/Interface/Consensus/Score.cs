using System;
using Cube.Consensus;
using Cube.Extensions;
using Cube.Interface.Network;

namespace Cube.Interface.Consensus
{
    /// <summary>
    /// A routing score of the node at an address: the projection of its routing vector onto a
    /// target vector, or an angle. Scores order and format as their value.
    /// </summary>
    public class Score : IComparable<Score>, IFormattable
    {
        public readonly Address Address;

        public readonly double Value;

        public Score(Address address, double value)
        {
            Address = address;
            Value = value;
        }

        public Score(IRoutingEntry entry, Vector v) : this(entry.Address, entry.CalculateScore(v))
        {
        }

        public static implicit operator double(Score score) => score.Value;

        public int CompareTo(Score other) => Value.CompareTo(other.Value);

        public string ToString(string format, IFormatProvider provider) => Value.ToString(format, provider);

        public override string ToString() => Value.ToString();
    }
}
