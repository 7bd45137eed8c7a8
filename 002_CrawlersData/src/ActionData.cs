/*
 * Serializes level actions as a one-byte type tag followed by fields specific to that type. Save
 * writes the tag from actionType. Load reads the tag back and hands the rest of the stream to the
 * matching subclass's Load, so each subclass Save must call the base Save before writing its own
 * fields.
 */
using System;

namespace CrawlersData
{
    /// <summary>
    /// Base action class, only for reference check
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class ActionData
    {
        public const ushort CURRENT_VERSION = 0;

        /// <summary>
        /// The numeric values of these members are what gets written to the file, so reordering or
        /// inserting members changes how existing files load.
        /// </summary>
        public enum ActionType
        {
            BaseAction = 0,
            ConsoleOutput,
            TextBox,
            ChangeGrid,
            Timer,
            SetPiece
        }

        public ActionData() { }

        public virtual void Save(QualaFen.BinaryStreamWriter writer)
        {
            writer.Write((byte)actionType);
        }

        public static ActionData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            byte actionType = reader.ReadByte();
            switch ((ActionType)actionType)
            {
                case ActionType.ConsoleOutput:
                    return ConsoleOutputActionData.Load(reader, loadedVersion);
                case ActionType.TextBox:
                    return TextBoxActionData.Load(reader, loadedVersion);
                case ActionType.ChangeGrid:
                    return ChangeGridActionData.Load(reader, loadedVersion);
                case ActionType.Timer:
                    return TimerActionData.Load(reader, loadedVersion);
                case ActionType.SetPiece:
                    return SetPieceActionData.Load(reader, loadedVersion);
            }

            // Any other tag, including BaseAction, yields a plain ActionData and reads no further
            // bytes.
            return new ActionData();
        }

        //properties
        public ActionType Type { get { return actionType; } }

        //members
        protected ActionType actionType;
    }
}
