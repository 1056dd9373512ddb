using QUASADEX.Commands.Chain;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Operations
{
    /// <summary>
    /// Implements CHAIN OPEN: the chain manager opens a chain of the given kind on the anchor in
    /// the catalog, for the acting principal.
    /// </summary>
    internal class ChainOpenOperation : CatalogOperation
    {
        private ChainManager _manager;

        public ChainOpenOperation(IExecutionContext ec)
            : base(ec)
        {
        }

        protected ChainOpenCommand Node { get; private set; }

        public ChainOpenOperation WithManager(ChainManager manager)
        {
            _manager = manager;
            return this;
        }

        public ChainOpenOperation WithNode(ChainOpenCommand node)
        {
            Node = node;
            SetActor(Node.Actor);
            SetSource(Node.Catalog);
            return this;
        }

        public IChainHandle Execute()
        {
            var anchor = AnchorConverter.ConvertToAnchor(EC, Node.Anchor);
            var chain = _manager.Open(Catalog, anchor, ActorRequired, Node.Kind);
            if (Node.Label != null)
            {
                chain.Label = Node.Label.ToString();
            }
            return chain;
        }
    }
}
