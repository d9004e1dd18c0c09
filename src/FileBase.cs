using System;
using System.Xml;

namespace CCCWrap
{
    /// <summary>
    /// Base of the exchange files, which all lie in DIR, the current directory.
    /// </summary>
    public abstract class FileBase
    {
        public const string DIR = ".";

        /// <summary>
        /// Writes a document whose root holds the session first, then what body writes.
        /// </summary>
        public static void WriteDocument(string file, string root, string ns, Action<XmlWriter> body)
        {
            XmlWriterSettings s = new XmlWriterSettings();
            s.Indent = true;
            using (XmlWriter xr = XmlWriter.Create(file, s))
            {
                xr.WriteStartDocument();
                xr.WriteStartElement(root, ns);
                xr.WriteElementString("session", Command.Session);
                body(xr);
                xr.WriteEndElement();
                xr.WriteEndDocument();
            }
        }
    }

    class ReportFile : FileBase
    {
        public static readonly string REPORT_FILE = DIR + "\\ccRep.$$$";
    }

    class LockFile : FileBase
    {
        private static readonly string LOCK_FILE = DIR + "\\ccLock.$$$";

        public static void Write()
        {
            WriteDocument(LOCK_FILE, "lock", xmlns.lockfile.LOCK, xr => { });
        }
    }
}
