/*
 * Column entry of a record descriptor. Clone is shallow, so Accessor and other references are
 * shared with the original.
 */
namespace MIF.Data.RecordSets
{
	public class MIColumn
	{
		public string Name;
		public MIDataType DataType;
		public string CellTemplate;
		public object Accessor;
		public MIColumnFlags Flags;
		public string Width;
		public string TextAlign;
		public string LabelRID;
		public int Index;
		public MIColumn Clone() => (MIColumn)this.MemberwiseClone();
	}
}
