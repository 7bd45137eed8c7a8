/*
 * Stores a tree of typed nodes in a little-endian binary layout: a type byte, a 16-bit ID, a
 * 32-bit data length, a 16-bit child count, the data bytes, then each child in the same layout.
 * The static Load reads the type byte and picks the class. That class's constructor reads the rest
 * through ReadHeaderData, the virtual ReadData and ReadChildren. Save writes the same fields in
 * the same order, and subclasses override only the data step.
 */
using System.Collections.Generic;
using System.IO;

namespace QualaFen
{
	public class Node
	{
		/// <summary>
		/// These values match the type bytes mapped by GetNodeTypeID and GetNodeTypeValue.
		/// </summary>
		public enum NodeTypeID
		{
			Node=0,
			String=1,
			Int=2
		}

		List<Node> children = new List<Node>();

		public Node(ushort id)
		{
			ID = id;
		}

		/// <summary>
		/// Expects the stream positioned just past the type byte, which the static Load has already
		/// consumed.
		/// </summary>
		public Node(BinaryStreamReader reader)
		{
			ReadHeaderData(reader);
			ReadData(reader);
			ReadChildren(reader);
		}

		protected void ReadHeaderData(BinaryStreamReader reader)
		{
			// Signed reads are cast back to unsigned, so stored bytes FF FF become ID 65535.
			ID = (ushort)reader.ReadShort();
			DataLength = (uint)reader.ReadInt();
			ChildCount = (ushort)reader.ReadShort();
		}

		protected virtual void ReadData(BinaryStreamReader reader)
		{
			// Plain nodes keep no payload; the bytes are read and dropped to reach the children.
			reader.ReadBytes((int)DataLength);
		}

		protected void ReadChildren(BinaryStreamReader reader)
		{
			for (ushort i = 0; i < ChildCount; i++)
			{
				Node child = Load(reader);
				children.Add(child);
			}
		}

		public void Save(BinaryStreamWriter writer)
		{
			SaveHeader(writer);
			SaveData(writer);
			SaveChildren(writer);
		}

		private void SaveHeader(BinaryStreamWriter writer)
		{
			writer.Write(GetNodeTypeValue(NodeType));
			writer.Write(ID);
			writer.Write(DataLength);
			writer.Write(ChildCount);
		}

		protected virtual void SaveData(BinaryStreamWriter writer)
		{
			// Writes DataLength zero bytes so the layout still matches what ReadData skips.
			writer.Write(new byte[DataLength]);
		}

		private void SaveChildren(BinaryStreamWriter writer)
		{
			for (ushort i=0; i<ChildCount; i++)
			{
				children[i].Save(writer);
			}
		}

		public void AddChild(Node child)
		{
			children.Add(child);
			// ChildCount is kept equal to the list size because the header and SaveChildren both
			// rely on it.
			ChildCount = (ushort)children.Count;
		}

		public void RemoveChild(Node child)
		{
			children.Remove(child);
			ChildCount = (ushort)children.Count;
		}

		public void RemoveChild(int index)
		{
			children.RemoveAt(index);
			ChildCount = (ushort)children.Count;
		}

		protected string ToStringChildren()
		{
			string value="";
			foreach (Node child in children)
			{
				value=string.Format("{0}\r\n    {1}", value, child);
			}
			return value;
		}

		public override string ToString()
		{
			return string.Format("type: {0} id: {1} dataLength: {2} children: {3} \r\n{4}", 
				NodeType, ID, DataLength, ChildCount, ToStringChildren()); 
		}

		public virtual NodeTypeID NodeType
		{
			get { return NodeTypeID.Node; }
		}
		public ushort ID { get; private set; }
		public virtual uint DataLength { get; protected set; }
		public ushort ChildCount { get; private set; }

		public static void Save(Stream stream, Node node)
		{
			BinaryStreamWriter writer = new BinaryStreamWriter(stream);
			node.Save(writer);
		}

		public static Node Load(Stream stream)
		{
			// Uses the default little-endian reader.
			BinaryStreamReader reader =  new BinaryStreamReader(stream);
			return Load(reader);
		}

		private static Node Load(BinaryStreamReader reader)
		{

			Node node = null;
			NodeTypeID type;
			try
			{
				type = GetNodeTypeID(reader.ReadByte());
			}
			catch (System.ArgumentException argEx)
			{
				// Only the type lookup error is wrapped; an EndOfStreamException from the read is
				// not caught here.
				throw new System.ArgumentException("Unrecognised node type", argEx);
			}

			switch(type)
			{
				case NodeTypeID.Node:
					node = new Node(reader);
					break;
				case NodeTypeID.String:
					node = new StringNode(reader);
					break;
				case NodeTypeID.Int:
					node = new IntNode(reader);
					break;
			}
			return node;
		}

		private static NodeTypeID GetNodeTypeID(byte value)
		{
			switch(value)
			{
				case 0: return NodeTypeID.Node;
				case 1: return NodeTypeID.String;
				case 2: return NodeTypeID.Int;
				default:
					throw new System.ArgumentException(string.Format("{0} is not a valid node type value", value));
			}
		}


		private static byte GetNodeTypeValue(NodeTypeID typeID)
		{
			switch(typeID)
			{
				case NodeTypeID.Node:		return 0;
				case NodeTypeID.String:		return 1;
				case NodeTypeID.Int :		return 2;
				default:
					return 0;
			}
		}
	}
}
