namespace CrawlersData
{
    /// <summary>
    /// This class is the action used for sending string data to the level console for the player.
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class ConsoleOutputActionData : ActionData
    {
        public const ushort CURRENT_VERSION = 0;

        public ConsoleOutputActionData()
        {
            actionType = ActionType.ConsoleOutput;
        }

        public ConsoleOutputActionData(string output)
            : this()
        {
            Output = output;
        }

        public override void Save(QualaFen.BinaryStreamWriter writer)
        {
            base.Save(writer);

            writer.Write((ushort)Output.Length);
            writer.Write(Output);
        }

        public static new ActionData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            ConsoleOutputActionData data = new ConsoleOutputActionData();

            ushort strLen = reader.ReadUShort();
            data.Output = reader.ReadString(strLen);

            return data;
        }

        //properties
        public string Output { get; set; }
    }
}
