/*
 * Converts a cycle computer's settings between a binary packet and an XML document, with the
 * public fields as the state shared by all four conversions. Decode fills the fields from a
 * settings reply, and ToXML writes them to the report file. FromXML fills them from a command
 * document, and Encode packs them into an outgoing packet. FromXML sets Temperature and
 * HomeAltitude only when their elements are present, so otherwise those two keep whatever an
 * earlier Decode or FromXML stored. Date, time and alarm are kept as digit strings, which Encode
 * packs two digits per byte.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using CCCWrap.Model;

namespace CCCWrap {
    class SettingCY : Setting {
        /// <summary>
        /// Encode and ToXML slice this in two-character steps up to index 11, so it must hold at
        /// least twelve digits.
        /// </summary>
        public string DateTime;
        /// <summary>
        /// Four digits, hour then minute, each zero-padded so that ToBCD reads whole pairs.
        /// </summary>
        public string Alarm;
        public long WheelA;
        public long WheelB;
        /// <summary>
        /// Holds a code that indexes sampleTimeArray, not the time itself.
        /// </summary>
        public int SampleTime;
        public long Odometer;
        public long HomeAltitude;
        public int TotalTimeHour;
        public int TotalTimeMin;
        /// <summary>
        /// These eight fields each hold 0 or 1, one bit of the packet's flag byte, while DateFormat
        /// and ModelType take whole bytes.
        /// </summary>
        public int Unit;
        public int WheelSelect;
        public int Temperature;
        public int TimeFormat;
        public int AlarmOnOff;
        public int OperationMode;
        public int SoundButton;
        public int SoundZone;
        public int DateFormat;
        public int ModelType;

        /// <summary>
        /// A field's code is its position in the matching table, so SampleTime 2 is reported as
        /// "5", and FromXML maps "5" back to 2 with the same table.
        /// </summary>
        private readonly string[] sampleTimeArray = { "2", "3", "5", "10" };
        readonly string[] lengthString = { "kilometer", "mile" };
        readonly string[] temperatureString = { "Celsius", "Fahrenheit" };
        readonly string[] dateFormatString = { "YYMMDD", "MMDDYY", "DDMMYY" };
        readonly string[] onOffString = { "off", "on" };

        /// <summary>
        /// Collapses any nonzero masked result to 1, so that 0x04 tested with mask 0x04 gives 1
        /// rather than 4.
        /// </summary>
        private int Bit(int flag,int mask) {
            if ((flag & mask) != 0) return 1;
            return 0;
        }

        /// <summary>
        /// Offsets here are byte offsets of the settings reply and differ from those Encode writes, so
        /// the two methods must be changed together.
        /// </summary>
        public override void Decode(Packet p) {
            // Twelve digits in YYMMDDhhmmss order; Alarm's four hhmm digits follow them.
            DateTime = p.NibbleString(0, 12);
            Alarm = p.NibbleString(6, 4);
            WheelA = p.GetShort(8);
            WheelB = p.GetShort(10);
            SampleTime = p.GetByte(12);
            Odometer = p.GetLong(13);
            HomeAltitude = p.GetSignedLong(17);
            TotalTimeHour = p.GetShort(21);
            TotalTimeMin = p.GetByte(23);
            // Unpacks one flag per bit from lowest to highest; for example, 0x05 sets Unit and
            // Temperature to 1 and leaves the other six at 0.
            int ch = p.GetByte(24);
            Unit = Bit(ch, 0x01);
            WheelSelect = Bit(ch, 0x02);
            Temperature = Bit(ch, 0x04);
            TimeFormat = Bit(ch, 0x08);
            AlarmOnOff = Bit(ch, 0x10);
            OperationMode = Bit(ch, 0x20);
            SoundButton = Bit(ch, 0x40);
            SoundZone = Bit(ch, 0x80);
            DateFormat = p.GetByte(25);
            ModelType = p.GetByte(26);
        }
        /// <summary>
        /// Packs the decimal digits at x and x+1 into one byte, high digit first, so "23" becomes
        /// 2*16+3 = 0x23; a non-digit or a string that is too short makes Parse or Substring throw.
        /// </summary>
        private byte ToBCD(string s, int x) {
            return (byte)(Int32.Parse(s.Substring(x, 1)) * 16 + Int32.Parse(s.Substring(x + 1, 1)));
        }

        /// <summary>
        /// Every offset here is the matching Decode offset plus two, for example WheelA at 10
        /// instead of 8, because of the two-byte prefix.
        /// </summary>
        public override Packet Encode() {
            Packet p = new Packet();
            p.Data[0] = (byte)'W';
            p.Data[1] = (byte)'R';
            p.Data[2] = ToBCD(DateTime, 0);
            p.Data[3] = ToBCD(DateTime, 2);
            p.Data[4] = ToBCD(DateTime, 4);
            p.Data[5] = ToBCD(DateTime, 6);
            p.Data[6] = ToBCD(DateTime, 8);
            p.Data[7] = ToBCD(DateTime, 10);
            p.Data[8] = ToBCD(Alarm, 0);
            p.Data[9] = ToBCD(Alarm, 2);
            p.SetShort(10, WheelA);
            p.SetShort(12, WheelB);
            p.Data[14] = (byte)SampleTime;
            p.SetLong(15, Odometer);
            p.SetLong(19, HomeAltitude);
            p.SetShort(23, TotalTimeHour);
            p.Data[25] = (byte)TotalTimeMin;
            // Rebuilds the byte with the same bit layout Decode reads; each flag must be 0 or 1,
            // or its value spills into the neighboring bits.
            byte ch = (byte)(Unit | (WheelSelect << 1) | (Temperature << 2) | (TimeFormat << 3)
                | (AlarmOnOff << 4) | (OperationMode << 5) | (SoundButton << 6) | (SoundZone << 7));
            p.Data[26] = ch;
            p.Data[27] = (byte)DateFormat;
            p.Data[28] = (byte)ModelType;
            // Called last, after every field byte is in place.
            p.CalcCheckSum();

            return p;
        }

        public override void ToXML() {
            XmlWriterSettings s = new XmlWriterSettings();
            s.Indent = true;
            // XmlWriter.Create overwrites the report file, and the using block flushes and closes
            // it even if a write throws.
            using (XmlWriter xr = XmlWriter.Create(ReportFile.REPORT_FILE, s)) {
                xr.WriteStartDocument();
                xr.WriteStartElement("report", xmlns.report.GET_STATE);
                xr.WriteElementString("session", Command.Session);
                xr.WriteStartElement("status");
                xr.WriteElementString("product", Model.Name());
                xr.WriteEndElement();   // status

                xr.WriteStartElement("settings");
                xr.WriteStartElement("unit");
                // Unit, Temperature, DateFormat, AlarmOnOff and SampleTime index string tables, so
                // a code outside a table's range throws IndexOutOfRangeException partway through
                // the file.
                xr.WriteAttributeString("length", lengthString[Unit]);
                // Only the CY300 reports temperature and home altitude; for other models those
                // values are left out of the report.
                if (Model is Model.CY300) {
                    xr.WriteAttributeString("temperature", temperatureString[Temperature]);
                }
                xr.WriteEndElement();

                xr.WriteStartElement("timedisplay");
                // Code 0 means a 24-hour display and any other value means 12-hour; FromXML
                // accepts only these two numbers.
                xr.WriteAttributeString("hour", (TimeFormat == 0 ? 24 : 12).ToString());
                xr.WriteAttributeString("date", dateFormatString[DateFormat]);
                xr.WriteEndElement();

                // Written as an empty marker element whose presence means mode 0; FromXML reads
                // that presence back the same way.
                if (OperationMode == 0) {
                    xr.WriteElementString("automode", null);
                }
                // Turns yymmddhhmmss into 20yy-mm-ddThh:mm:ssZ, assuming the year falls in the
                // 2000s.
                xr.WriteElementString("time", "20" + DateTime.Substring(0, 2) + "-" + DateTime.Substring(2, 2) + "-"
                    + DateTime.Substring(4, 2) + "T" + DateTime.Substring(6, 2) + ":" + DateTime.Substring(8, 2) + ":"
                    + DateTime.Substring(10, 2) + "Z");
                // Drops at most one leading zero, so "0730" becomes "7:30" and "0005" becomes
                // "0:05".
                string a = Alarm.Substring(0, 2) + ":" + Alarm.Substring(2, 2);
                if (a.Substring(0, 1) == "0") a = a.Substring(1);

                xr.WriteStartElement("alarm");
                xr.WriteAttributeString("setting", onOffString[AlarmOnOff]);
                xr.WriteString(a);
                xr.WriteEndElement();

                // Two sensor entries are always written, number 1 carrying WheelA and number 2
                // carrying WheelB, and the empty selected marker goes only on the one that
                // WheelSelect points to.
                xr.WriteStartElement("sensor");
                xr.WriteAttributeString("type", "isc");
                xr.WriteAttributeString("no", "1");
                if (WheelSelect == 0) {
                    xr.WriteElementString("selected", null);
                }
                xr.WriteElementString("wheel", WheelA.ToString());
                xr.WriteEndElement();

                xr.WriteStartElement("sensor");
                xr.WriteAttributeString("type", "isc");
                xr.WriteAttributeString("no", "2");
                if (WheelSelect == 1) {
                    xr.WriteElementString("selected", null);
                }
                xr.WriteElementString("wheel", WheelB.ToString());
                xr.WriteEndElement();

                xr.WriteElementString("odometer", Odometer.ToString());
                // Minutes are padded to two digits, so 5 hours and 7 minutes is written as "5:07".
                xr.WriteElementString("totaltime", TotalTimeHour.ToString() + ":" + TotalTimeMin.ToString("d2"));
                if (Model is Model.CY300) {
                    xr.WriteStartElement("altitude");
                    xr.WriteElementString("home", HomeAltitude.ToString());
                    xr.WriteEndElement();
                }

                xr.WriteElementString("sampletime", sampleTimeArray[SampleTime]);

                // Each flag set to 1 becomes an empty child element, and the sound element is
                // written even when both flags are off.
                xr.WriteStartElement("sound");
                if (SoundButton == 1) {
                    xr.WriteElementString("button", null);
                }
                if (SoundZone == 1) {
                    xr.WriteElementString("hrzone", null);
                }
                xr.WriteEndElement();

                xr.WriteEndElement();   // settings

                xr.WriteEndElement();   // report
                xr.WriteEndDocument();
            }
        }

        /// <summary>
        /// Overwrites fields one after another, so an exception partway through leaves the earlier
        /// fields already changed.
        /// </summary>
        public override void FromXML(XMLEx x) {
            Unit = x.Code("/x:command/x:settings/x:unit/@length", lengthString);
            // When this check fails, Temperature keeps its previous value.
            if (x.Bool("/x:command/x:settings/x:unit/@temperature")) {
                Temperature = x.Code("/x:command/x:settings/x:unit/@temperature", temperatureString);
            }
            int timeFormat = x.Int("/x:command/x:settings/x:timedisplay/@hour");
            switch (timeFormat) {
                case 12: TimeFormat = 1; break;
                case 24: TimeFormat = 0; break;
                default: throw new XmlException();
            }
            DateFormat = x.Code("/x:command/x:settings/x:timedisplay/@date", dateFormatString);

            // This is the inverse of ToXML: an automode element means mode 0, and its absence
            // means 1.
            OperationMode = x.Bool("/x:command/x:settings/x:automode") ? 0 : 1;

            // Time
            {
                string s = x.Text("/x:command/x:settings/x:time");
                // The pattern is not anchored, so text around a match is accepted; the capture
                // groups are concatenated into the twelve-digit string that Encode expects.
                Regex r = new Regex(@"20(\d{2})-(\d{2})-(\d{2})T(\d{2}):(\d{2}):(\d{2})");
                if (!r.IsMatch(s)) throw new XmlException();
                Match m = r.Match(s);
                DateTime = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value
                    + m.Groups[4].Value + m.Groups[5].Value + m.Groups[6].Value;
            }

            // Alarm
            AlarmOnOff = x.Code("/x:command/x:settings/x:alarm/@setting", onOffString);
            // The D2 format keeps the alarm at four digits, so hour 7 and minute 5 give "0705",
            // which ToBCD can pack.
            HourMin hm = new HourMin(x.Text("/x:command/x:settings/x:alarm"), 23);
            Alarm = hm.Hour.ToString("D2") + hm.Min.ToString("D2");

            // Sensor
            {
                // Zero serves as the marker for "not yet seen", which works because a valid wheel
                // value must be at least 100.
                int[] w = { 0, 0 };
                int wheelSelect = -1;
                foreach (XmlNode n in x.List("/x:command/x:settings/x:sensor")) {
                    XmlAttribute t = n.Attributes["type"];
                    // Sensors whose type is missing or is not "isc" are skipped, not rejected.
                    if (t == null) continue;
                    if (t.Value != "isc") continue;
                    int i = Int32.Parse(n.Attributes["no"].Value);
                    if (i < 1 || i > 2) throw new XmlException();
                    --i;
                    // A second sensor with the same number is rejected.
                    if (w[i] != 0) throw new XmlException();
                    w[i] = Int32.Parse(n.InnerText);
                    if (w[i] < 100 || w[i] > 3999) throw new XmlException();
                    // At most one sensor may carry the selected marker.
                    if (n.SelectSingleNode("x:selected", x.NS()) != null) {
                        if (wheelSelect != -1) throw new XmlException();
                        else wheelSelect = i;
                    }
                }
                // Requires both wheels and exactly one selection, and only then writes the three
                // fields, so a rejected sensor list leaves the previous wheel settings in place.
                if (wheelSelect == -1 || w[0] == 0 || w[1] == 0) throw new XmlException();
                WheelSelect = wheelSelect;
                WheelA = w[0];
                WheelB = w[1];
            }

            // The bounds 0 and 999999 are passed to RangeInt for checking.
            Odometer = x.RangeInt("/x:command/x:settings/x:odometer", 0, 999999);
            HourMin hm2 = new HourMin(x.Text("/x:command/x:settings/x:totaltime"), 9999);
            TotalTimeHour = hm2.Hour;
            TotalTimeMin = hm2.Min;

            // This value is read only when the element is present, which matches ToXML writing it
            // for CY300 only.
            if (x.Bool("/x:command/x:settings/x:altitude/x:home")) {
                HomeAltitude = x.RangeInt("/x:command/x:settings/x:altitude/x:home", 0, 99999);
            }

            SampleTime = x.Code("/x:command/x:settings/x:sampletime", sampleTimeArray );

            // A missing element clears the flag to 0, the reverse of ToXML writing the element
            // only for 1.
            SoundButton = x.Bool("/x:command/x:settings/x:sound/x:button") ? 1 : 0;
            SoundZone = x.Bool("/x:command/x:settings/x:sound/x:hrzone") ? 1 : 0;
        }
    }
}
