using System.Text;

namespace Serialization.BER
{
    public static class Utility
    {
        /// <summary>
        /// One line per node, indented by depth: the tag, then for a primitive its length and
        /// value in hex.
        /// </summary>
        public static string BerPrettyPrint(BERNode node)
        {
            var text = new StringBuilder();
            Print(text, node, 0);
            return text.ToString();
        }

        private static void Print(StringBuilder text, BERNode node, int depth)
        {
            text.Append(' ', 2 * depth).Append(node.Tag);
            if (node.Tag.IsConstructed)
            {
                text.Append('\n');
                foreach (var child in node.Nodes) Print(text, child, depth + 1);
            }
            else
            {
                var value = node.Value ?? new byte[0];
                text.Append(' ').Append(value.Length).Append(": ");
                foreach (var b in value) text.Append(b.ToString("X2"));
                text.Append('\n');
            }
        }
    }
}
