/*
 * Turns a flat stream of tag-length-value parse events into a BERNode tree, using a stack of open
 * constructed nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Serialization.BER
{
    public class BERNodeFactory
    {
        /// <summary>
        /// ENTER opens a constructed node under the current parent, VALUE adds a primitive leaf,
        /// and LEAVE closes the innermost open node. Whatever completes at the top level becomes
        /// root, so when there are several top-level elements the last one wins. Example: a
        /// SEQUENCE holding an INTEGER yields ENTER, VALUE, LEAVE, and the final pop returns the
        /// SEQUENCE.
        /// </summary>
        public BERNode Parse(byte[] buffer, TLVParserBase parser = null)
        {
			// build BER node tree
			parser = parser ?? new X690Parser();
			BERNode root = null;
            BERNode n;
            var stack = new Stack<BERNode>();
            parser.Input = buffer;
            try
            {
                while (parser.Read())
                {
                    switch (parser.Event)
                    {
                        case TLVParseEvent.ENTER:
                            n = new BERNode(parser.Tag);
                            if (0 < stack.Count) stack.Peek().Nodes.Add(n);
                            stack.Push(n);
                            break;
                        case TLVParseEvent.VALUE:
                            n = new BERNode(parser.Tag, parser.Value);
                            if (0 < stack.Count)
                            {
                                stack.Peek().Nodes.Add(n);
                            }
                            else root = n;
                            break;
                        case TLVParseEvent.LEAVE:
                            if (1 < stack.Count)
                            {
                                stack.Pop();
                            }
                            else root = stack.Pop();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the parser or in tree building is rethrown as BERException, with
                // the original exception as the inner one.
                throw new BERException("E5084-12: BER/TLV parsing failed.", e);
            }
            // Empty input, or input whose outermost constructed element never closes, leaves root
            // null.
            if (root == null) throw new BERException("E5084-13: BER/TLV parsing failed.");
            return root;
        }
    }
}
