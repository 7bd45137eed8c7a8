/*
 * Serializes level events: a bit set of trigger conditions, the IDs of actions to run, and a
 * maximum trigger count. Load reads these shared fields first. If the distance-check bit is set,
 * DistanceCheckEventData.Load then reads the extra fields that follow, and the shared fields are
 * copied onto that object. Save writes in the same order, base fields first, so the two stay in
 * step.
 */
using System.Collections.Generic;
using System.Linq;

namespace CrawlersData
{
    public class EventData
    {
        public const ushort CURRENT_VERSION = 1;

        /// <summary>
        /// Trigger values are single bits and can be combined; for example 0x21 means level start
        /// plus distance check.
        /// </summary>
        public const uint TRIGGER_LEVEL_START = 0x1;
        public const uint TRIGGER_LEVEL_COMPLETE = 0x2;
        public const uint TRIGGER_LEVEL_FAILED = 0x4;
        public const uint TRIGGER_POWER_CONSUMED = 0x8;
        public const uint TRIGGER_PLAYER_DEATH = 0x10;
        public const uint TRIGGER_DISTANCE_CHECK = 0x20;
        public const uint TRIGGER_PLAYER_DUG = 0x40;
        public const uint TRIGGER_PLAYER_COLLECTED_POWER = 0x80;

        public EventData()
        {
            ActionIDs = new List<byte>();
            // A new event defaults to firing on level start.
            Triggers = TRIGGER_LEVEL_START;
        }

        public virtual void Save(QualaFen.BinaryStreamWriter writer)
        {
            writer.Write(Triggers);
            // The action count is stored in one byte, so only up to 255 IDs fit; a larger count
            // wraps when cast.
            byte count = (byte)ActionIDs.Count;
            writer.Write(count);
            writer.Write(ActionIDs.ToArray());
            writer.Write(MaxTriggerCount);
        }

        public static EventData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            uint triggers = reader.ReadUInt();

            //load action IDs
            List<byte> actions = new List<byte>();
            byte actionCount = reader.ReadByte();
            actions.AddRange(reader.ReadBytes(actionCount));

            ushort maxTrigger = 0;
            // MaxTriggerCount is only read from the stream when the loaded version is exactly 3;
            // otherwise it is left at 0.
            if (loadedVersion == 3)
            {
                maxTrigger = reader.ReadUShort();
            }

            EventData data;
            // The trigger bits decide which type to build, so a DistanceCheckEventData must keep
            // this bit set in Triggers or its extra fields will not be read back.
            if ((triggers & TRIGGER_DISTANCE_CHECK) > 0)
            {
                data = DistanceCheckEventData.Load(reader, loadedVersion);
            }
            else
            {
                data = new EventData();
            }

            data.Triggers = triggers;
            data.ActionIDs.AddRange(actions);
            data.MaxTriggerCount = maxTrigger;
            return data;
        }

        //Properties
        public uint Triggers { get; set; }
        public List<byte> ActionIDs { get; set; }
        public ushort MaxTriggerCount { get; set; }
    }

    public class DistanceCheckEventData : EventData
    {
        public const ushort CURRENT_VERSION = 0;

        public DistanceCheckEventData()
            : base()
        {
        }

        public override void Save(QualaFen.BinaryStreamWriter writer)
        {
            base.Save(writer);

            writer.Write(Distance);
            writer.Write(Crawler1);
            // A crawler value of 0 means the check uses a fixed cell, so its X and Y indexes
            // follow; any other value writes no coordinates.
            if (Crawler1 == 0)
            {
                writer.Write(XIndex1);
                writer.Write(YIndex1);
            }
            writer.Write(Crawler2);
            if (Crawler2 == 0)
            {
                writer.Write(XIndex2);
                writer.Write(YIndex2);
            }
        }

        public static DistanceCheckEventData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            DistanceCheckEventData data = new DistanceCheckEventData();

            data.Distance = reader.ReadFloat();
            data.Crawler1 = reader.ReadByte();
            if (data.Crawler1 == 0)
            {
                data.XIndex1 = reader.ReadUShort();
                data.YIndex1 = reader.ReadUShort();
            }
            data.Crawler2 = reader.ReadByte();
            if (data.Crawler2 == 0)
            {
                data.XIndex2 = reader.ReadUShort();
                data.YIndex2 = reader.ReadUShort();
            }

            return data;
        }

        //Properties
        public float Distance { get; set; }
        public byte Crawler1 { get; set; }
        public byte Crawler2 { get; set; }
        public ushort XIndex1 { get; set; }
        public ushort YIndex1 { get; set; }
        public ushort XIndex2 { get; set; }
        public ushort YIndex2 { get; set; }
    }
}
