namespace CrawlersData
{
    /// <summary>
    /// This class is the action used for changing the state of the grid.
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class ChangeGridActionData : ActionData
    {
        public const ushort CURRENT_VERSION = 0;

        public ChangeGridActionData()
        {
            actionType = ActionType.ChangeGrid;
        }

        public override void Save(QualaFen.BinaryStreamWriter writer)
        {
            base.Save(writer);

            // Both indices must be set before saving. Load reads them back in this same order,
            // followed by the state byte.
            StartIndex.Save(writer);
            EndIndex.Save(writer);
            writer.Write((byte)State);
        }

        public static new ActionData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            ChangeGridActionData gridData = new ChangeGridActionData();

            //load start and end indexes
            gridData.StartIndex = CellIndexData.Load(reader, loadedVersion);
            gridData.EndIndex = CellIndexData.Load(reader, loadedVersion);

            //state
            gridData.State = (GridData.CellData.CellState)reader.ReadByte();

            return gridData;
        }

        //properties
        public CellIndexData StartIndex { get; set; }
        public CellIndexData EndIndex { get; set; }
        public GridData.CellData.CellState State { get; set; }
    }
}
