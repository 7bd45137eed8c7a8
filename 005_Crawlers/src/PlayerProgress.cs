/*
 * Holds a player's progress (name, last completed level and next level) and reads or writes it as
 * a binary save. The string overloads build a path under the game title's Saves folder and open
 * the storage container. They then pass a stream to the stream overloads and close the container
 * afterwards. The stream layout is a ushort version followed by three strings, each prefixed by a
 * one-byte length. Save and Load must keep these fields in the same order.
 */
using System;
using System.IO;
using System.Text;
using QualaFen;
using TorlaVex.Misc;
using TorlaVex;
using TorlaVex.FileSystem;

namespace Crawlers {
    internal class PlayerProgress {
        #region Fields

        public const ushort CURRENT_VERSION = 0;

        private GameWorld world;
        private StringBuilder str;

        #endregion 

        #region Construction

        public PlayerProgress(GameWorld world)
            : this(world, "") {
        }

        public PlayerProgress(GameWorld world, string name) {
            this.world = world;

            Name = name;
            LastCompletedLevel = "";
            NextLevel = "A Light Start";
            // The builder is borrowed from STStringUtil for this object's whole life and handed
            // back only in the finalizer. Both path-building methods reuse it.
            str = STStringUtil.PopStringBuilder();
        }

        #endregion 

        #region Destruction

        ~PlayerProgress() {
            STStringUtil.PushStringBuilder(str);
        }

        #endregion 

        #region Methods

        /// <summary>
        /// Save this progress.
        /// </summary>
        public void Save(string saveName) {
            // Clears text left by an earlier Format call, so the path is not appended to an old
            // one.
            str.Length = 0;
            string filePath = str.Format("{0}\\Saves\\{1}", world.GameTitle, saveName).ToString();
            StorageManager storageManager = world.StorageManager;
            storageManager.OpenContainer();
            using (Stream stream = storageManager.OpenFile(filePath, FileMode.Create)) {
                Save(stream);
            }
            storageManager.CloseContainer();
        }

        /// <summary>
        /// Save this progress.
        /// </summary>
        public void Save(Stream stream) {
            BinaryStreamWriter writer = new BinaryStreamWriter(stream);
            writer.Write(CURRENT_VERSION);
            // Each string is preceded by its length as a byte, which Load reads to know how many
            // characters follow.
            writer.Write((byte)Name.Length);
            writer.Write(Name);
            writer.Write((byte)LastCompletedLevel.Length);
            writer.Write(LastCompletedLevel);
            if (!string.IsNullOrEmpty(NextLevel)) {
                writer.Write((byte)NextLevel.Length);
                writer.Write(NextLevel);
            } else {
                // A zero length marks NextLevel as unset. Load then skips the string and keeps
                // whatever NextLevel already holds, for example the constructor's "A Light Start".
                writer.Write((byte)0); //Next Level not set
            }

            
        }

        /// <summary>
        /// Load this progress.
        /// </summary>
        public void Load(string saveName) {
            string filePath = str.Format("{0}\\Saves\\{1}", world.GameTitle, saveName).ToString();
            StorageManager storageManager = world.StorageManager;
            storageManager.OpenContainer();
            try {
                // If there is no save file, nothing is read and every property keeps its current
                // value. The finally block still closes the container if Load throws.
                if (storageManager.FileExists(filePath)) {
                    using (Stream stream = storageManager.OpenFile(filePath, FileMode.Open)) {
                        Load(stream);
                    }
                }
            } finally {
                storageManager.CloseContainer();
            }
        }

        /// <summary>
        /// Load this progress.
        /// </summary>
        public void Load(Stream stream) {
            //Open Binary Reader.
            BinaryStreamReader reader = new BinaryStreamReader(stream);

            //Read save file version, exit if not recognised.
            ushort versionNumber = reader.ReadUShort();
            // Older or equal versions are accepted. With CURRENT_VERSION 0, a file that starts
            // with version 1 throws here before any property is changed.
            if (versionNumber > CURRENT_VERSION) {
                throw new Exception(string.Format("Could not load unsupported version {0}, only version {1} or earlier supported", versionNumber, CURRENT_VERSION));
            }

            byte length = reader.ReadByte();
            Name = reader.ReadString(length);

            length = reader.ReadByte();
            LastCompletedLevel = reader.ReadString(length);

            length = reader.ReadByte();
            // Matches the zero-length marker written by Save, so an unset next level leaves
            // NextLevel unchanged.
            if (length > 0) {
                NextLevel = reader.ReadString(length);
            }
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public string LastCompletedLevel { get; set; }

        public string NextLevel { get; set; }

        public string SaveLocation { get; set; }

        #endregion 
    }
}
