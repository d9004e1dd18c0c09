/*
 * Collects a download's packets in order, then Decode groups them into records and ToXML writes
 * the chosen records to the report file. Add must get every packet before Decode runs, and Decode
 * must run before ToXML, which reads only the grouped records. Model and Unit have to be set
 * before ToXML, which writes the name and the length unit from them.
 */
using System.Collections.Generic;

namespace CCCWrap
{
    /// <summary>
    /// The packets of a download, split into records at each header packet.
    /// </summary>
    public class Data
    {
        public CCModel Model;
        public int Unit;

        private readonly List<Packet> packets = new List<Packet>();
        private readonly List<List<SampleData>> records = new List<List<SampleData>>();

        public void Add(Packet p)
        {
            packets.Add(p);
        }

        public void Decode()
        {
            foreach (Packet p in packets)
            {
                // End packets add nothing, and any other packet that is not data opens a new,
                // empty record, so record numbers follow the order of the header packets.
                if (p.isEnd()) continue;
                if (!p.isData())
                {
                    records.Add(new List<SampleData>());
                    continue;
                }
                var sample = new SampleData();
                sample.Decode(p);
                // Each sample joins the latest record, so a header packet has to come before the
                // first data packet.
                records[records.Count - 1].Add(sample);
            }
        }

        /// <summary>Writes the getdata report with the records that Command.File selects.</summary>
        public void ToXML()
        {
            FileBase.WriteDocument(ReportFile.REPORT_FILE, "report", xmlns.report.GET_DATA, xr => {
                xr.WriteStartElement("status");
                xr.WriteElementString("product", Model.Name());
                xr.WriteEndElement();   // status
                xr.WriteStartElement("unit");
                // Unit 0 gives kilometer and any other value gives mile.
                xr.WriteAttributeString("length", Unit == 0 ? "kilometer" : "mile");
                xr.WriteEndElement();

                // Records are numbered from 1 in download order, the same numbers FileSelection
                // reads from the command; with file 2 chosen, only records[1] is written.
                for (int no = 1; no <= records.Count; no++)
                {
                    if (!Command.File.isAll() && !Command.File.Number.ContainsKey(no)) continue;
                    xr.WriteStartElement("file");
                    xr.WriteAttributeString("no", no.ToString());
                    foreach (SampleData s in records[no - 1])
                    {
                        xr.WriteStartElement("sample");
                        xr.WriteAttributeString("no", s.PointNo.ToString());
                        // Time is written only with valid metadata, and latitude and longitude
                        // only with a valid GPS fix, so one sample's attributes can differ from
                        // its neighbour's.
                        if (s.ValidMetaData) xr.WriteAttributeString("time", s.SampleTime);
                        xr.WriteAttributeString("rate", s.SampleRate.ToString());
                        xr.WriteAttributeString("distance", s.Distance);
                        xr.WriteAttributeString("speed", s.Speed.ToString());
                        xr.WriteAttributeString("hrm", s.HRM.ToString());
                        xr.WriteAttributeString("cad", s.CAD.ToString());
                        xr.WriteAttributeString("pow", s.POW.ToString());
                        xr.WriteAttributeString("altitude", s.AltitudeData.ToString());
                        if (s.ValidGPS)
                        {
                            xr.WriteAttributeString("latitude", s.Latitude);
                            xr.WriteAttributeString("longitude", s.Longitude);
                        }
                        xr.WriteEndElement();   // sample
                    }
                    xr.WriteEndElement();   // file
                }
            });
        }
    }
}
