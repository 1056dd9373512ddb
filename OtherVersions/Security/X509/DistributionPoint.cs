/*
 * Reads and writes a CRL distribution point as a BER SEQUENCE. Load keeps the name from context
 * tag [0] and the raw reasons bytes from tag [1]. ToNode writes only the name, so Reasons are not
 * re-encoded.
 */
using Serialization.BER;
using Security.X500;
namespace Security.X509
{
	public class DistributionPoint
	{
		public GeneralName Name { get; set; }
		public byte[] Reasons { get; set; }
		public DistributionPoint()
		{
		}
		public DistributionPoint(BERNode node)
		{
			Load(node);
		}
		public void Load(BERNode parentnode)
		{
			parentnode.ValidateTag(UniversalTags.SEQUENCE);
			foreach (BERNode xn in parentnode.Nodes)
			{
				switch (xn.Tag.Number)
				{
				case 0:
					LoadName(xn);
					break;
				case 1:
					Reasons = xn.Value;
					break;
				default:
					break;
				}
			}
		}
		void LoadName(BERNode parentnode)
		{
			foreach (BERNode xn in parentnode.Nodes)
			{
				switch (xn.Tag.Number)
				{
				case 0:
					// Only the first GeneralName inside the [0] element is kept; a later [0]
					// element overwrites Name.
					Name = new GeneralName(xn.Nodes[0]);
					break;
				default:
					break;
				}
			}
		}
		public BERNode ToNode()
		{
			BERNode x = BERNode.CreateSequence();
			if (Name != null)
			{
				BERNode y = new BERNode(new X690Tag(TagClass.ContextSpecific, true, 0));
				y.Nodes.Add(BERNode.CreateContextSpecific(0, Name.ToNode()));
				x.Nodes.Add(y);
			}
			return x;
		}
	}
}
