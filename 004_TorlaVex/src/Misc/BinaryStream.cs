namespace TorlaVex.Misc
{
    /// <summary>
    /// Stream class to wrap a byte array containing a bit or more raw data
    /// </summary>
    public class BinaryStream
    {
        #region Class Variables

        private byte[] data;
        private int position;

        #endregion
        
        #region Constructor

        /// <summary>
        /// Keeps the caller's array, so later changes to it show through the stream.
        /// </summary>
        public BinaryStream(ref byte[] data)
        {
            this.data = data;
            position = 0;
        }

        #endregion

        #region Reading Variables

        public byte ReadByte()
        {
            // Check we're not at the end of our stream
            if (position >= data.Length)
            {
                // Return gracefully
                return 0;
            }
            return data[position++];
        }

        public short ReadShort()
        {
            // Check we're not at the end of our stream
            if (position + 2 > data.Length)
            {
                // Return garceful
                return 0;
            }

            // Load bytes
            int shortValue = data[position++];
            // Big-endian: bytes 0x01 0x02 give 258.
            shortValue <<= 8;
            shortValue += data[position++];

            // Return short
            return (short)shortValue;
        }

        public int ReadInt()
        {
            // Check we're not at the end of our stream
            if (position + 4 > data.Length)
            {
                // Return garceful
                return 0;
            }

            // Load bytes
            int intValue = data[position++];
            intValue <<= 8;
            intValue += data[position++];
            intValue <<= 8;
            intValue += data[position++];
            intValue <<= 8;
            intValue += data[position++];

            // Return int
            return intValue;
        }

        public float ReadFloat()
        {
            // Returns the integer value converted to float, not the bits read as a float: bytes 00
            // 00 00 02 give 2.0.
            return ReadInt();
        }

        public string ReadString(int length)
        {
            // Check we're not at the end of our stream
            if (position + length > data.Length)
            {
                // Return garceful
                return "";
            }

            // Load string
            string result = "";

            // Add
            for (int i = 0; i < length; i++)
            {
                // Each byte becomes one char, so only single-byte text is read as written.
                result += (char)data[position++];
            }

            // return
            return result;
        }

        public bool EndOfStream()
        {
            // Stays false if Position is set beyond the end of the data.
            return position == data.Length;
        }

        #endregion

        #region Properties

        public int Position
        {
            get { return position; }
            set { position = value; }
        }

        #endregion
    }
}
