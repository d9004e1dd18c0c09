using System.IO;
using System.Xml;

namespace CCCWrap
{
    /// <summary>
    /// The cancel file, written by the caller to stop the running command.
    /// </summary>
    class Cancel : FileBase
    {
        private static readonly string CANCEL_FILE = DIR + "\\ccCancel.$$$";

        /// <summary>True when the cancel file exists and holds the running command's session.</summary>
        public static bool Check()
        {
            if (!File.Exists(CANCEL_FILE))
                return false;
            var d = new XmlDocument();
            d.Load(CANCEL_FILE);
            var n = new XmlNamespaceManager(d.NameTable);
            n.AddNamespace("x", xmlns.cancel.CANCEL);
            var session = d.SelectSingleNode("/x:cancel/x:session", n);
            return session != null && session.InnerText == Command.Session;
        }
    }
}
