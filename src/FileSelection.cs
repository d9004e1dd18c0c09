using System;
using System.Collections.Generic;
using System.Xml;

namespace CCCWrap
{
    /// <summary>
    /// The records a command names: all, or the numbers in Number, counted from 1.
    /// </summary>
    public class FileSelection
    {
        public Dictionary<int, bool> Number = new Dictionary<int, bool>();
        private bool all;

        public FileSelection(XMLEx x)
        {
            foreach (XmlNode f in x.List("/x:command/x:file"))
            {
                if (f.InnerText == "all")
                    all = true;
                else
                    Number[Int32.Parse(f.InnerText)] = true;
            }
        }

        public bool isAll()
        {
            return all;
        }
    }
}
