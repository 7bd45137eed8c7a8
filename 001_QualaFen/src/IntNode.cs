/*
 * A node whose payload is one four-byte signed integer, read and written through the Node header,
 * data and children sequence.
 */
namespace QualaFen
{
	public class IntNode : Node
	{
		public IntNode(ushort id):base(id) 
		{
			// New nodes always declare four data bytes, the size SaveData writes for Value.
			DataLength = 4;
		}
		public IntNode(BinaryStreamReader reader):base(reader) { }

		protected override void ReadData(BinaryStreamReader reader)
		{
			// Reads exactly four bytes whatever DataLength the loaded header declared.
			Value = reader.ReadInt();
		}

		protected override void SaveData(BinaryStreamWriter writer)
		{
			writer.Write(Value);
		}

		public override string ToString()
		{
			return string.Format("type: {0} id: {1} dataLength: {2} value: {3} children: {4} \r\n{5}", 
				NodeType, ID, DataLength, Value, ChildCount, ToStringChildren()); 
		}

		public override NodeTypeID NodeType
		{
			get { return NodeTypeID.Int; }
		}

		public int Value{get; set;}
	}
}
