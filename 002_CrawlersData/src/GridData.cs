using System.Linq;

namespace CrawlersData
{
    /// <summary>
    /// Stores a 2D grid in our custom format. Cell data is stored a column at a time.
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class GridData
    {
        public GridData() { }

        public void Save(QualaFen.BinaryStreamWriter writer)
        {
            //write grid size
            writer.Write(Width);
            writer.Write(Height);

            //write cell data
            for (byte x = 0; x < Width; ++x)
            {
                for (byte y = 0; y < Height; ++y)
                {
                    cells[x, y].Save(writer);
                }
            }
        }

        public static GridData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            //create grid
            GridData grid = new GridData();

            //read grid size
            grid.Width = reader.ReadByte();
            grid.Height = reader.ReadByte();

            //allocate cells
            grid.cells = new CellData[grid.Width, grid.Height];

            //read cell data
            for (byte x = 0; x < grid.Width; ++x)
            {
                for (byte y = 0; y < grid.Height; ++y)
                {
                    grid.cells[x, y] = CellData.Load(reader, loadedVersion);
                }
            }

            return grid;
        }

        /// <summary>
        /// This causes the grid to allocate memory for each cell of the grid
        /// </summary>
        public void SetupNewGrid(byte width, byte height, CellData.CellState initialState)
        {
            this.Width = width;
            this.Height = height;

            // This replaces any existing cells. Every cell gets its own object, so changing one
            // cell does not change the others.
            cells = new CellData[Width, Height];

            for (byte x = 0; x < Width; ++x)
            {
                for (byte y = 0; y < Height; ++y)
                {
                    cells[x, y] = new CellData(initialState);
                }
            }
        }

        /// <summary>
        /// This is how you obtain access to the individual cells of the grid
        /// </summary>
        public CellData this[int x, int y]
        {
            get
            {
                return cells[x, y];
            }
        }

        //Properties
        public byte Width { get; private set; }
        public byte Height { get; private set; }
        private CellData[,] cells;

        //Nested Classes

        /// <summary>
        /// Stores information about a grid cell. This should only ever change the save version
        /// to a higher value. If you connot maintain backwards compatibility then you must create
        /// a new CellData class in a new namespace like 'CrawlersData.Levels.VersionX'
        /// This is so you can load old cell data.
        /// VERSIONS
        ///  0 - The beginning
        /// </summary>
        public class CellData
        {
            private const ushort CURRENT_VERSION = 0;

            public CellData()
            {
                // Cells created without a state, including every loaded cell before its state byte
                // is read, start as Earth.
                State = CellState.Earth;
            }

            public CellData(CellState state)
            {
                State = state;
            }

            public void Save(QualaFen.BinaryStreamWriter writer)
            {
                writer.Write((byte)State);
            }

            public static CellData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
            {
                CellData cell = new CellData();
                // The byte is cast without any check, so a value that is not a defined CellState
                // still loads.
                cell.State = (CellState)reader.ReadByte();
                return cell;
            }

            //properties
            public CellState State { get; set; }

            public enum CellState
            {
                Empty = 0,          //dug out from digger, has been used to travel to a new location
                Earth,              //regular earth, digable and provides visibility bonus
                Rock,               //rock, only solid cell type, not digable, blocks LoS
                Water,              //water, digable, no movement bonuses but can't use transport
                Power               //power, digable, yields 1 power point to digger, fixed location intial value
            }
        }//CellData
    }
}
