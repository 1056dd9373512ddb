using QUASADEX.Commands;
using QUASADEX.Commands.Chain;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using static QUASADEX.Converter.CommonConverters;

namespace QUASADEX.Catalog.Operations
{
    /// <summary>
    /// Implements CHAIN WRITE: the content is put into the chain's storage and appended to the
    /// chain as its next block.
    /// </summary>
    internal class ChainWriteOperation : StandardOperation
    {
        public ChainWriteOperation(IExecutionContext ec)
            : base(ec)
        {
        }

        protected ChainWriteCommand Node { get; private set; }

        public ChainWriteOperation WithNode(ChainWriteCommand node)
        {
            Node = node;
            return this;
        }

        /// <summary>
        /// Returns the key of the written content.
        /// </summary>
        public object Execute()
        {
            var chain = ChainConverter.ConvertToChainHandle(EC, Node.Chain);
            using (var content = ContentConverter.ConvertToStream(EC, Node.Content))
            {
                var key = chain.Put(content, out StreamLocator locator);
                chain.Write(new ChainWriteParameters { ContentKey = key, Locator = locator });
                return key;
            }
        }
    }
}
