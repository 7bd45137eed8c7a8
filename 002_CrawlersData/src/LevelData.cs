using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CrawlersData
{
    /// <summary>
    /// This is the container for all the information about a level. This class contains mostly
    /// other container classes which will be serialized into a file that Crawlers can use to build
    /// whatever level the crawler wants. Only ever have the container classes make backwards
    /// compatible changes. If you cannot do so then create a new class specifically for that different version
    /// and put it in a new namespace that is named like 'CrawlersData.Levels.VersionX
    /// VERSIONS
    ///  0 - The beginning
    ///  1 - Added support for new level, added NextLevelInfo
    ///  2 - Added support for regions (didn't end up using them, but left the code ready just in case we ever want to go back)
    ///  3 - Added Max trigger setting and removed code sections in favor of set pieces
    /// </summary>
    public class LevelData
    {
        public const ushort CURRENT_VERSION = 3;

        public LevelData()
        {
            Events = new List<EventData>();
            Actions = new List<ActionData>();
            SetPieces = new List<SetPieceData>();
            SeekerSpawnPoints = new List<CellIndexData>();
            NextLevelInfo = new NextLevelInfoData();
            Regions = new List<RegionData>();
        }

        public static LevelData Load(Stream stream)
        {
            //initialize reader
            QualaFen.BinaryStreamReader reader = new QualaFen.BinaryStreamReader(stream);

            //get save version
            ushort loadedVersion = reader.ReadUShort();
            // Versions up to the current one are accepted. Each section added after version 0 is
            // read only when the file's version includes it.
            if (loadedVersion > CURRENT_VERSION)
            {
                throw new LevelLoadException(
                    string.Format("Could not load unsupported version {0}, only version {1} or earlier supported",
                    loadedVersion, CURRENT_VERSION));
            }

            LevelData level = new LevelData();

            // The fields must be read in exactly the order Save writes them, because nothing in
            // the format marks where a field starts.
            level.Lair = CellIndexData.Load(reader, loadedVersion);

            //misc data
            level.RequiredPower = reader.ReadByte();
            level.PlayerReviveCost = reader.ReadByte();
            level.MaxSeekers = reader.ReadByte();
            level.Flags = reader.ReadUInt();
            byte seekerSpawnPointCount = reader.ReadByte();
            for (byte i = 0; i < seekerSpawnPointCount; i++)
            {
                level.SeekerSpawnPoints.Add(CellIndexData.Load(reader, loadedVersion));
            }

            //load grid
            level.Grid = GridData.Load(reader, loadedVersion);

            //load events
            byte eventCount = reader.ReadByte();
            for (byte i = 0; i < eventCount; ++i)
            {
                level.Events.Add(EventData.Load(reader, loadedVersion));
            }

            //load actions
            byte actionCount = reader.ReadByte();
            for (byte i = 0; i < actionCount; ++i)
            {
                level.Actions.Add(ActionData.Load(reader, loadedVersion));
            }

            //load set pieces
            byte setPieceCount = reader.ReadByte();
            for (byte i = 0; i < setPieceCount; ++i)
            {
                level.SetPieces.Add(SetPieceData.Load(reader, loadedVersion));
            }

            //load next level
            if (loadedVersion >= 1)
            {
                level.NextLevelInfo = NextLevelInfoData.Load(reader, loadedVersion);
            }

            //load regions
            if (loadedVersion >= 2)
            {
                byte regionCount = reader.ReadByte();
                for (byte i = 0; i < regionCount; ++i)
                {
                    level.Regions.Add(RegionData.Load(reader, loadedVersion));
                }
            }

            return level;
        }

        public static void Save(Stream stream, LevelData level)
        {
            //initialize writer
            QualaFen.BinaryStreamWriter writer = new QualaFen.BinaryStreamWriter(stream);

            // write save version
            writer.Write(CURRENT_VERSION);

            // The order here must match Load field for field.
            level.Lair.Save(writer);

            //misc info
            writer.Write(level.RequiredPower);
            writer.Write(level.PlayerReviveCost);
            writer.Write(level.MaxSeekers);
            writer.Write(level.Flags);
            writer.Write((byte)level.SeekerSpawnPoints.Count);
            foreach (var index in level.SeekerSpawnPoints)
            {
                index.Save(writer);
            }

            //save grid
            level.Grid.Save(writer);

            //save events
            writer.Write((byte)level.Events.Count);
            foreach (var e in level.Events)
            {
                e.Save(writer);
            }

            //save actions
            byte actionCount = (byte)level.Actions.Count;
            writer.Write(actionCount);
            foreach (var action in level.Actions)
            {
                action.Save(writer);
            }

            //save set pieces
            writer.Write((byte)level.SetPieces.Count);
            foreach (var setPiece in level.SetPieces)
            {
                setPiece.Save(writer);
            }

            //save next level
            level.NextLevelInfo.Save(writer);

            //save regions
            writer.Write((byte)level.Regions.Count);
            foreach (var region in level.Regions)
            {
                region.Save(writer);
            }
        }

        //properties
        public GridData Grid { get; set; }
        public byte RequiredPower { get; set; }
        public byte PlayerReviveCost { get; set; }
        public byte MaxSeekers { get; set; }
        public uint Flags { get; set; }
        /// <summary>
        /// Events and actions are found by their position in these lists. Reordering or removing an
        /// entry changes which item every stored ID points to.
        /// </summary>
        public List<EventData> Events { get; set; }     //index is 'eventID'
        public List<ActionData> Actions { get; set; }   //index is 'actionID'
        public List<SetPieceData> SetPieces { get; set; } //index is 'setPieceID'
        public CellIndexData Lair { get; set; }
        public List<CellIndexData> SeekerSpawnPoints { get; set; }
        public NextLevelInfoData NextLevelInfo { get; set; }
        public List<RegionData> Regions { get; set; }   //index is 'regionID'
    }

    /// <summary>
    /// Exception thrown when loading a level fails
    /// </summary>
    public class LevelLoadException : Exception
    {
        public LevelLoadException()
            : base()
        { }

        public LevelLoadException(string message)
            :base(message)
        { }

        public LevelLoadException(string message, Exception innerException)
            :base(message, innerException)
        { }
    }
}
