/*
 * A node whose payload is a string stored one byte per character, with DataLength holding the
 * character count.
 */
namespace QualaFen
{
	public class StringNode : Node
	{
		/// <summary>
		/// Field initializers run before the base constructor, so this is already set when Node's
		/// reader constructor calls ReadData.
		/// </summary>
		string data = string.Empty;

		public StringNode(ushort id):base(id) { }
		public StringNode(BinaryStreamReader reader):base(reader) { }

		protected override void ReadData(BinaryStreamReader reader)
		{
			Value = reader.ReadString((int)DataLength);
		}

		protected override void SaveData(BinaryStreamWriter writer)
		{
			writer.Write(Value);
		}

		public override string ToString()
		{
			return string.Format("type: {0} id: {1} dataLength: {2} value: \"{3}\" children: {4} \r\n{5}", 
				NodeType, ID, DataLength, data, ChildCount, ToStringChildren()); 
		}
			
		public override NodeTypeID NodeType
		{
			get { return NodeTypeID.String; }
		}

		public string Value 
		{ 
			get {return data;} 
			set 
			{
				data = value; 
				// Each character is written as one byte, so the character count equals the bytes
				// SaveData writes.
				DataLength =(uint) data.Length;
			}
		}
	}
}
