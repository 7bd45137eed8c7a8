/*
 * Stores a rectangular level region as a cell position plus a width and height, written and read
 * back in that order.
 */
namespace CrawlersData
{
    /// <summary>
    /// This class stores the information for a level region.
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class RegionData
    {
        public const ushort CURRENT_VERSION = 0;

        public RegionData()
        {
            // Position starts at cell (0,0) so a new region can be saved before a position is
            // assigned.
            Position = new CellIndexData();
        }

        public void Save(QualaFen.BinaryStreamWriter writer)
        {
            Position.Save(writer);
            writer.Write(Width);
            writer.Write(Height);
        }

        public static RegionData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            RegionData region = new RegionData();

            // Reads the two position bytes first, mirroring Save, then the one-byte width and
            // height.
            region.Position = CellIndexData.Load(reader, loadedVersion);

            region.Width = reader.ReadByte();
            region.Height = reader.ReadByte();

            return region;
        }

        //properties
        public CellIndexData Position { get; set; }
        public byte Width { get; set; }
        public byte Height { get; set; }
    }
}
