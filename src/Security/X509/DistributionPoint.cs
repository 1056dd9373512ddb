/*
 * Holds one distribution point entry. Load walks a DER SEQUENCE, sending a context tag 0 child to
 * LoadName and keeping the raw bytes of a context tag 1 child as Reasons; children with other tags
 * are ignored. ToNode rebuilds only the name nesting.
 */
using Serialization.BER;
using Security.X500;

namespace Security.X509
{
	/// <summary>
	/// <see cref="https://tools.ietf.org/html/rfc5280#section-4.2.1.13"/>
	/// </summary>
	public class DistributionPoint
	{
		/// <summary>
		/// Gets or sets the distribution point name.
		/// </summary>
		/// <value>The point.</value>
		public GeneralName Name { get; set; }

		/// <summary>
		/// Gets or sets the bitmapped reasons field.
		/// </summary>
		/// <value>The reasons.</value>
		public byte[] Reasons { get; set; } = null;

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

			foreach (var child in parentnode.Nodes) {
				switch (child.Tag.Number) {
					case 0:
						LoadName(child);
						break;

					case 1:
						Reasons = child.Value;
						break;
				}
			}
		}

		private void LoadName(BERNode parentnode)
		{
			foreach (var child in parentnode.Nodes) {
				switch (child.Tag.Number) {
					case 0:
						// Only the first GeneralName inside the tag 0 element is kept, and a later
						// tag 0 child replaces an earlier one.
						this.Name = new GeneralName(child.Nodes[0]);
						break;

					default:
						break;
				}
			}
		}

		public BERNode ToNode()
		{
			BERNode rv = BERNode.CreateSequence();

			if (this.Name != null) {
				// This is the constructed tag 0 wrapper that LoadName unpacks. When Name is null
				// nothing is added, so the result is an empty sequence.
				var dps = new BERNode(new X690Tag(TagClass.ContextSpecific, true, 0));

				dps.Nodes.Add(BERNode.CreateContextSpecific(0, this.Name.ToNode()));
				rv.Nodes.Add(dps);
			}

			return rv;
		}
	}
}
