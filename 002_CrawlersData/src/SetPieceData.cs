/*
 * Stores a named set piece with a list of 16-bit action entries, written as a one-byte key length,
 * the key, a two-byte count, then each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CrawlersData
{
    /// <summary>
    /// This class stores the information for a level set piece.
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class SetPieceData
    {
        public const ushort CURRENT_VERSION = 0;

        public SetPieceData()
        {
            Actions = new List<ushort>();
        }

        public void Save(QualaFen.BinaryStreamWriter writer)
        {
            // The key length is cast to a byte, so keys longer than 255 characters do not fit this
            // field.
            writer.Write((byte)Key.Length);
            writer.Write(Key);

            writer.Write((ushort)Actions.Count);
            foreach (var action in Actions)
            {
                writer.Write(action);
            }
        }

        public static SetPieceData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            SetPieceData data = new SetPieceData();

            byte strLen = reader.ReadByte();
            data.Key = reader.ReadString(strLen);

            ushort numActions = reader.ReadUShort();
            // Entries are read in stored order, so their order in Actions matches what was saved.
            for (ushort i = 0; i < numActions; ++i)
            {
                data.Actions.Add(reader.ReadUShort());
            }

            return data;
        }

        //properties
        public string Key { get; set; }
        public List<ushort> Actions { get; set; }
    }
}
