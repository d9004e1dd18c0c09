namespace CCCWrap
{
    /// <summary>
    /// Reads the fields of a packet; every offset is a byte offset but Nibble's, and numbers are
    /// big-endian.
    /// </summary>
    public abstract class ArrayBase
    {
        public byte[] Data;

        /// <summary>Nibble i: the high half of byte i/2 for an even i, the low half for an odd one.</summary>
        public int Nibble(int i)
        {
            return (i % 2 == 0) ? Data[i / 2] >> 4 : Data[i / 2] & 0x0F;
        }

        public int GetByte(int i)
        {
            return Data[i];
        }

        public int GetShort(int i)
        {
            return (Data[i] << 8) | Data[i + 1];
        }

        public long GetLong(int i)
        {
            return (uint)GetSignedLong(i);
        }

        public int GetSignedLong(int i)
        {
            return (Data[i] << 24) | (Data[i + 1] << 16) | (Data[i + 2] << 8) | Data[i + 3];
        }

        /// <summary>n nibbles from byte i as hex digits, so BCD bytes 24 03 15 give "240315".</summary>
        public string NibbleString(int i, int n)
        {
            string s = "";
            for (int k = i * 2; k < i * 2 + n; k++)
                s += Nibble(k).ToString("X");
            return s;
        }
    }
}
