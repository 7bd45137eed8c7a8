namespace CrawlersData
{
    /// <summary>
    /// A typical cell index: a tuple of (X,Y) where each component is an index into the grid list
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class CellIndexData
    {
        public const ushort CURRENT_VERSION = 0;

        public CellIndexData() { }
        public CellIndexData(byte x, byte y)
        {
            X = x;
            Y = y;
        }

        public void Save(QualaFen.BinaryStreamWriter writer)
        {
            // X and Y are each written as one byte, X first.
            writer.Write(X);
            writer.Write(Y);
        }

        public static CellIndexData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            CellIndexData data = new CellIndexData();
            data.X = reader.ReadByte();
            data.Y = reader.ReadByte();
            return data;
        }

        //properties
        public byte X { get; set; }
        public byte Y { get; set; }
    }
}
