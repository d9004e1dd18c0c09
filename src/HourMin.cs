using System;
using System.Xml;
using System.Text.RegularExpressions;

namespace CCCWrap
{
    /// <summary>
    /// A time of "H:MM", the hour up to a maximum and the minutes up to 59; else XmlException.
    /// </summary>
    class HourMin
    {
        public int Hour;
        public int Min;

        public HourMin(string s, int maxHour)
        {
            Match m = Regex.Match(s, @"^([0-9]+):([0-5][0-9])$");
            if (!m.Success || !Int32.TryParse(m.Groups[1].Value, out Hour) || Hour > maxHour)
                throw new XmlException("Bad time: " + s);
            Min = Int32.Parse(m.Groups[2].Value);
        }
    }
}
