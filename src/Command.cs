/*
 * Reads a command file in two stages and exposes the result through static members shared by every
 * command. Parse1 loads the XML, records the session text and picks a Command subclass from the
 * root element's namespace into Type. Parse2 on that instance then reads the parts only that
 * command needs, using the document and namespace manager Parse1 left in d and n. Parse1 must
 * therefore run first. Every parse failure except a missing file is turned into
 * InvalidCommandException.
 */
using System;
using System.IO;
using System.Xml;

namespace CCCWrap
{
    public abstract class Command : FileBase
    {
        private static readonly String COMMAND_FILE = DIR+"\\ccCmd.$$$";

        public static string Session;
        public static FileSelection File;
        public static Setting Config;
        public static Command Type;

        protected static XmlDocument d;
        protected static XmlNamespaceManager n;

        public static void Parse1()
        {
            try {
                d = new XmlDocument();
                try {
                    d.Load(COMMAND_FILE);
                } catch (FileNotFoundException) {
                    throw new NoCommandException();
                }

                XmlElement root = d.DocumentElement;
                // The root's xmlns value both names the command and is bound to the prefix x, so
                // the XPath below matches elements in that namespace. A root with no xmlns
                // attribute fails here and ends up as InvalidCommandException.
                string ns = root.Attributes.GetNamedItem("xmlns").Value;

                n = new XmlNamespaceManager(d.NameTable);
                n.AddNamespace("x", ns);

                Session = d.SelectSingleNode("/x:command/x:session", n).InnerText;

                switch (ns) {
                    case xmlns.command.GET_STATE:
                        Type = new GetState();
                        break;
                    case xmlns.command.GET_DATA:
                        Type = new GetData();
                        break;
                    case xmlns.command.ERASE_DATA:
                        Type = new EraseData();
                        break;
                    case xmlns.command.SET_CONFIG:
                        Type = new SetConfig();
                        break;
                    default :
                        throw new InvalidCommandException();
                }
            }
            catch (NoCommandException)
            {
                // Kept as is so a missing file is reported apart from a malformed one.
                throw;
            }
            catch (Exception)
            {
                throw new InvalidCommandException();
            }

        }

        public abstract void Parse2();

    }

    class GetState : Command
    {
        public override void Parse2()
        {
        }
    }

    class GetData : Command
    {
        public override void Parse2()
        {
            try
            {
                File = new FileSelection(new XMLEx(d, n));
            }
            catch (Exception)
            {
                throw new InvalidCommandException();
            }
        }
    }

    class EraseData : Command
    {
        public override void Parse2()
        {
            try
            {
                File = new FileSelection(new XMLEx(d, n));
            }
            catch (Exception)
            {
                throw new InvalidCommandException();
            }
        }
    }

    class SetConfig : Command
    {
        public override void Parse2()
        {
            try
            {
                var x = new XMLEx(d, n);
                // GetInstance chooses the setting object from the parsed XML, and FromXML then
                // fills it. The failure's message is kept in the InvalidCommandException.
                Config = SettingGL.GetInstance(x);
                Config.FromXML(x);

            }
            catch (Exception e)
            {
                throw new InvalidCommandException(e.Message);
            }
        }
    }
}
