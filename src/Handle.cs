/*
 * Talks to the device through the USBXpress library by exchanging fixed-size packets. A Handle
 * finds the device by product string, opens it, and runs a handshake, a settings read, a full data
 * download, erasure or a config write. Each exchange writes one command packet and then reads
 * through Read, which waits up to 60 seconds, honours cancellation, and drops timeouts, 0xFE
 * packets and repeats. The model learned from the device is kept statically and supplies the
 * setting and data decoders. SampleData and GPSDirection decode one sample packet into values and
 * signed coordinate strings.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace CCCWrap
{
    class Handle
    {
        IntPtr HandleID;
        /// <summary>
        /// Last packet Read accepted; a new packet equal to it is treated as a repeat and skipped.
        /// Cleared on Open.
        /// </summary>
        private Packet oldReceiveData = new Packet();
        public RXQueueStatus QueueStatus;
        public uint QueueSize;
        /// <summary>
        /// Set by Handshake and replaced by ReadSetting. ReadAllData needs it set to build its
        /// accumulator.
        /// </summary>
        public static CCModel Model;
        
        /// <summary>
        /// Static, so the device index found by the last constructed Handle is the one every Open
        /// uses.
        /// </summary>
        private static uint deviceNo;

        public Handle()
        {
            var Devname = new StringBuilder();
            var devices = new USBXpress.Devices();
            // The first device whose product string equals "8887" wins. If none matches,
            // NoDeviceException is thrown.
            for (uint i = 0; i < devices.count; i++)
            {
                USBXpress.SLUSBXpressDLL.SI_GetProductString(i, Devname, 0x00);
                if (Devname.ToString().Equals("8887"))
                {
                    deviceNo = i;
                    return;
                }
            }

            throw new NoDeviceException();
        }

        /// <summary>Open RenrotoCC</summary>
        public void Open()
        {
            int rtn = USBXpress.SLUSBXpressDLL.SI_Open(deviceNo, ref HandleID);
            USBXpress.SLUSBXpressDLL.SI_SetBaudRate(HandleID, 115200);
            USBXpress.SLUSBXpressDLL.SI_FlushBuffers(HandleID, 1, 1);
            oldReceiveData.Clear();
            Trace.WriteLine("Open:"+ rtn);
        }

        /// <summary>Close RenrotoCC</summary>
        public void Close()
        {
            int rtn = USBXpress.SLUSBXpressDLL.SI_Close(HandleID);
            Trace.WriteLine("Close: " + rtn);
        }

        /// <summary>Receive data</summary>

        public void Read(Packet receiveData)
        {
            var timeOut = DateTime.Now.Ticks + 600000000;  // 60 sec

            USBXpress.SLUSBXpressDLL.SI_SetTimeouts(10000, 10000);

            int status;

            // Each pass checks the deadline and cancellation before reading. A silent device
            // therefore ends in CommFailureException after about 60 seconds, and a cancel request
            // is noticed between reads.
            while (true)
            {
                uint BytesReceived = 0;
                var overlapped = new IntPtr();

                if (DateTime.Now.Ticks >= timeOut)
                    throw new CommFailureException();

                if (Cancel.Check())
                {
                    var cancelPacket = new Packet();
                    // The device is sent a packet with byte 35 set to 0xF9 before
                    // CanceledException is raised.
                    cancelPacket.Data[35] = 0xF9;
                    Write(cancelPacket.Data);
                    throw new CanceledException();
                }

                CheckRXQueue();

                status = USBXpress.SLUSBXpressDLL.SI_Read(HandleID, receiveData.Data, Packet.Size, ref BytesReceived, overlapped);
                var result = ReturnCode.ValueOf(status);
                Trace.WriteLine("Read: "+ result + " Size:"+ BytesReceived);
                Trace.WriteLine(receiveData);

                if (result.Equals(ReturnCode.ReadTimedOut))
                {
                    Trace.WriteLine("<timeout>");
                    continue;
                }

                if (receiveData.Data[0] == 0xFE) // ready packet
                {
                    Trace.WriteLine("<0xFE>");
                    continue;
                }

                // Equality with the last accepted packet means the same packet was read again, so
                // it is dropped.
                if (receiveData.Equals(oldReceiveData))
                {
                    Trace.WriteLine("<skip>");
                    continue;
                }

                break;
            }

            receiveData.Copy(oldReceiveData);

            // A nonzero read status is passed on as DevCode, which Logic.Do reports when it is not
            // negative.
            if (status != 0)
            {
                var e = new DeviceReportException();
                e.DevCode = status;
                throw e;
            }
        }

        /// <summary>Send data</summary>

        public int Write(Byte[] Data)
        {
            uint BytesWritten = 0;
            var overlapped = new IntPtr();
            int status;

            Trace.WriteLine(Dump(Data));

            status = USBXpress.SLUSBXpressDLL.SI_Write(HandleID, Data, (uint)Data.Length, ref BytesWritten, overlapped);
            Trace.WriteLine("Write: " + status);
            return status;
        }


        public void CheckRXQueue()
        {
            uint queueSize=0;
            uint queueStatus=0;
            var rtn = USBXpress.SLUSBXpressDLL.SI_CheckRXQueue(HandleID, ref queueSize, ref queueStatus);
            this.QueueSize = queueSize;
            QueueStatus = RXQueueStatus.ValueOf((int)queueStatus);
            Trace.WriteLine("CheckRXQueue:" + rtn + "Buffer: " + queueSize + "Mode:" + QueueStatus);
        }

        public void FlushBuffers()
        {
            int rtn = USBXpress.SLUSBXpressDLL.SI_FlushBuffers(HandleID, 1, 1);
            Trace.WriteLine("FlushBuffers:" + rtn);
        }

        /// <summary>
        /// Flushes stale bytes and sends a packet whose first two bytes are 0xEE. The device is
        /// accepted only if the reply passes isHandshakeOK, and the reply's model becomes Model.
        /// </summary>
        public void Handshake()
        {
            var data = new byte[Packet.Size];

            data[0] = 0xEE;
            data[1] = 0xEE;

            var res = new Packet();
            FlushBuffers();
            USBXpress.SLUSBXpressDLL.SI_SetTimeouts(10000, 10000);
            Write(data);
            Read(res);

            if (!res.isHandshakeOK())
                throw new NoDeviceException();

            Model = res.model;
        }

        public SettingGL ReadSetting()
        {
            var data = new byte[Packet.Size];
            var response = new Packet();
            data[34] = 0xEE;
            data[35] = 0xEE;
            Write(data);
            Read(response);

            // Bytes 34 and 35 of the reply must echo the 0xEE pair that was sent; otherwise the
            // reply is rejected.
            if (response.Data[34] != 0xEE || response.Data[35] != 0xEE)
                throw new InvalidDataException("Illigal Footer");

            // Byte 26 of the settings reply selects the model, and this replaces the one from the
            // handshake.
            Model = CCModel.GetInstance(response.Data[26]);
            var setting = Model.Setting();
            setting.Decode(response);
            return setting;
        }


        /// <summary>
        /// Sends the download command, then reads until a packet reports isEnd, adding each new
        /// packet to an accumulator made by the current Model. Consecutive identical packets are
        /// skipped, and n counts packets added after the first.
        /// </summary>
        public Data ReadAllData()
        {
            var data = new byte[Packet.Size];
            var receive = new Packet();

            var time = DateTime.Now.Ticks;

            int n=0;

            data[0] = 0x08;
            data[1] = 0x08;
            data[2] = 0xAA;
            data[3] = 0xAA;

            var acc = Model.Data();

            Write(data);
            Read(receive);
            acc.Add(receive);

            while (!receive.isEnd())
            {
                var newTime = DateTime.Now.Ticks;
                // Ten million ticks is one second, so progress is written at most once a second
                // with the running packet count.
                if (newTime >= time + 10000000)
                {
                    Progress.WriteActive(n);
                    time = newTime;
                }
                CheckRXQueue();
                var old = receive;
                receive = new Packet();
                Read(receive);
                if (old.Equals(receive))
                {
                    Trace.WriteLine("<Skip>");
                    continue;
                }
                acc.Add(receive);
                n++;
            }

            return acc;
        }

        /// <summary>
        /// A file of -1 erases everything by setting bytes 33 and 34 to 0xFF; any other value is
        /// written as a short at byte 33. Byte 35 carries 0xFD, and the reply must echo 0xFD there
        /// or CommFailureException is thrown.
        /// </summary>
        public void EraseData(int file)
        {
            var command = new Packet();
            var response = new Packet();
            command.Data[35] = 0xfd;
            if (file == -1) {
                command.Data[34] = 0xFF;   // all
                command.Data[33] = 0xFF;   // all
            } else {
                command.SetShort(33, file);
            }

            Write(command.Data);
            Read(response);

            if (response.Data[35] != 0xFD) {
                throw new CommFailureException("Not End Packet.");
            }

        }

        /// <summary>
        /// Encodes the setting parsed from the command file. Byte 35 of the reply must be 0xFF.
        /// </summary>
        public void SetConfig()
        {
            var command = Command.Config.Encode();
            var response = new Packet();

            Write(command.Data);
            Read(response);

            if (response.Data[35] != 0xff) {
                throw new CommFailureException("Not End Packet.");
            }
        }

        public void Disconnect()
        {
        }

        /// <summary>
        /// Hex dump for tracing: bytes 0x0A and 0xFF give "0A FF " with a trailing space.
        /// </summary>
        private string Dump(byte[] buf)
        {
            var s = "";
            for (int i = 0; i < buf.Length; i++)
            {
                s += buf[i].ToString("X2") + " ";
            }
            return s;
        }

    }

    public class SampleData
    {
        public bool ValidMetaData;
        public bool ValidGPS;
        public int SampleRate;
        public double Speed;
        public int HRM;
        public int CAD;
        public int POW;
        public double AltitudeData;
        public String Distance;
        public String Latitude;
        public String Longitude;
        public String SampleTime;
        public int PointNo;

        
        /// <summary>
        /// Reads fixed offsets of one sample packet and scales them. For example, 123456 at offset
        /// 0 gives Distance "1.23", 253 at offset 4 gives Speed 25.3, and the signed value at 10 is
        /// divided by 100 for altitude.
        /// </summary>
        public virtual void Decode(Packet p)
        {
            ValidMetaData = true;

            Distance = (p.GetLong(0) / 100000.0).ToString("F2");
            Speed = p.GetShort(4) / 10.0;
            HRM = p.GetByte(6);
            POW = p.GetShort(7);
            CAD = p.GetByte(9);
            AltitudeData = p.GetSignedLong(10) / 100.0;
            SampleRate = p.GetByte(14);

            var direction = new GPSDirection(
                p.Data[19],
                p.Data[25]
                );

            ValidGPS = direction.Valid;

            // Coordinates are degrees plus minutes with a four-digit fraction. If the BCD reads
            // give 35, 41 and 2500, the latitude is 35 + (41 + 0.25) / 60 = 35.6875, written
            // "35.687500" and prefixed with "-" for south.
            if (ValidGPS)
            {
                var Lat_dd = p.BCD(15, 2);
                var Lat_mm = p.BCD(16, 2);
                var Lat_ss = p.BCD(17, 4);
                var Lat = Lat_dd + (Lat_mm + Lat_ss / 10000.0) / 60.0;

                Latitude = direction.Lat + Lat.ToString("F6");

                var Lon_dd = p.BCD(20, 4);
                var Lon_mm = p.BCD(22, 2);
                var Lon_ss = p.BCD(23, 4);
                var Lon = Lon_dd + (Lon_mm + Lon_ss / 10000.0) / 60.0;

                Longitude = direction.Lon + Lon.ToString("F6");
            }

            // An unparsable timestamp only marks the sample's metadata invalid; decoding goes on
            // to read PointNo at offset 32.
            try
            {
                SampleTime = new DateTimeEx(p.Data, 26).ToString();
            }
            catch (Exception)
            {
                ValidMetaData = false;
            }
            PointNo = p.GetShort(32);
        }
    }

    /// <summary>
    /// Turns the hemisphere bytes into sign prefixes: "-" for S or W and empty for N or E. Valid is
    /// true only when both bytes are recognised. Any other byte leaves it false and stops before
    /// the remaining sign is set.
    /// </summary>
    public class GPSDirection
    {
        public Boolean Valid { private set; get; }
        public String Lat { private set; get; }
        public String Lon { private set; get; }

        public GPSDirection(byte lat, byte lon)
        {
            if (lat == 'S')
            {
                Lat = "-";
            }
            else if (lat == 'N')
            {
                Lat = "";
            }
            else
            {
                Valid = false;
                return;
            }

            if (lon == 'W')
            {
                Lon = "-";
            }
            else if (lon == 'E')
            {
                Lon = "";
            }
            else
            {
                Valid = false;
                return;
            }

            Valid = true;
        }
    }
}
