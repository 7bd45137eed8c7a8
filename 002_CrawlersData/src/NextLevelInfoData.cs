namespace CrawlersData
{
    /// <summary>
    /// This class stores info about what to load when transitioning levels
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class NextLevelInfoData
    {
        public const ushort CURRENT_VERSION = 0;

        public NextLevelInfoData() { }

        public void Save(QualaFen.BinaryStreamWriter writer)
        {
            // Paths longer than 255 characters are cut short by the byte cast. A null FilePath
            // throws here.
            writer.Write((byte)FilePath.Length);
            writer.Write(FilePath);
        }

        public static NextLevelInfoData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            NextLevelInfoData info = new NextLevelInfoData();

            byte strLen = reader.ReadByte();
            info.FilePath = reader.ReadString(strLen);

            return info;
        }

        //properties
        public string FilePath { get; set; }
    }
}
