namespace CCCWrap
{
    /// <summary>
    /// Device settings of one model, converted between the device packet and the XML.
    /// </summary>
    public abstract class Setting
    {
        public CCModel Model;

        public abstract void Decode(Packet p);

        public abstract Packet Encode();

        public abstract void ToXML();

        public abstract void FromXML(XMLEx x);
    }
}
