using System;

namespace CCCWrap
{
    /// <summary>
    /// A time held as six BCD bytes YYMMDDhhmmss; a byte that is not two decimal digits or a date
    /// that doesn't exist throws.
    /// </summary>
    class DateTimeEx
    {
        private readonly DateTime time;

        public DateTimeEx(byte[] data, int start)
        {
            var v = new int[6];
            for (int i = 0; i < 6; i++)
            {
                int hi = data[start + i] >> 4, lo = data[start + i] & 0x0F;
                if (hi > 9 || lo > 9) throw new FormatException("Not BCD");
                v[i] = hi * 10 + lo;
            }
            time = new DateTime(2000 + v[0], v[1], v[2], v[3], v[4], v[5]);
        }

        public override string ToString()
        {
            return time.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
        }
    }
}
