namespace CrawlersData
{
    /// <summary>
    /// This class is the action used for sending a set piece key to start
    /// its actions.
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class SetPieceActionData : ActionData
    {
        public const ushort CURRENT_VERSION = 0;

        public SetPieceActionData() : base()
        {
            actionType = ActionType.SetPiece;
        }

        public override void Save(QualaFen.BinaryStreamWriter writer)
        {
            base.Save(writer);

            // A key longer than 255 characters does not round-trip.
            writer.Write((byte)SetPieceKey.Length);
            writer.Write(SetPieceKey);
        }

        public static new ActionData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            SetPieceActionData setPieceData = new SetPieceActionData();

            //load data of action
            int strLen = reader.ReadByte();
            setPieceData.SetPieceKey = reader.ReadString(strLen);

            return setPieceData;
        }

        //properties
        public string SetPieceKey { get; set; }
    }
}
