using System.Xml;

namespace CCCWrap
{
    /// <summary>
    /// The settings with the counts of the device's memory, which a download expects.
    /// </summary>
    class SettingGL : SettingCY
    {
        public int RunCount;
        public int TrackCount;

        public override void Decode(Packet p)
        {
            base.Decode(p);
            RunCount = p.GetShort(27);
            TrackCount = p.GetShort(29);
        }

        /// <summary>
        /// The settings of the model that the command's product names; an unknown name throws
        /// XmlException.
        /// </summary>
        public static SettingGL GetInstance(XMLEx x)
        {
            string name = x.Text("/x:command/x:product");
            foreach (CCModel m in CCModel.Models)
            {
                if (m.Name() == name)
                    return m.Setting();
            }
            throw new XmlException();
        }
    }
}
