/*
 * Runs one command end to end. Do parses the command file, writes the lock file, finishes parsing,
 * and then calls the device routine matching the command type. Each routine checks the USBXpress
 * library, opens a Handle, checks its receive queue and handshakes before its own exchange, and
 * closes the handle in a finally block. Do turns the outcome into a single progress record:
 * FAILURE with an error code and message, or SUCCESS.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace CCCWrap
{
    class Logic
    {
        /// <summary>
        /// Touching the device count and version objects makes a missing USBXpress library surface
        /// here as NoDLLException, and traces the versions found.
        /// </summary>
        static void Init()
        {
            try
            {
                var d = new USBXpress.Devices();
                Trace.WriteLine(string.Format("count {0:x}", d.count));
                var dllVersion = USBXpress.DLLVersion.instance;
                Trace.WriteLine(string.Format("DLL {0:x}-{1:x}", dllVersion.high, dllVersion.low));
                var driverVersion = USBXpress.DriverVersion.instance;
                Trace.WriteLine(string.Format("Driver {0:x}-{1:x}", driverVersion.high, driverVersion.low));
            }
            catch (System.DllNotFoundException)
            {
                throw new NoDLLException();
            }
        }

        public static void Do()
        {
            try
            {
                // Parse1 runs before LockFile.Write, so a missing or malformed command file fails
                // before the lock file is written.
                Command.Parse1();
                LockFile.Write();
                Command.Type.Parse2();

                if (Command.Type is GetState) ReadSetting();
                if (Command.Type is GetData) ReadAllData();
                if (Command.Type is EraseData) EraseData();
                if (Command.Type is SetConfig) SetConfig();

            }
            catch (ErrorException e)
            {
                var p = new Progress();
                p.Status = "FAILURE";
                p.Error = e.Code();
                p.Description = e.Message;
                // DevCode is only reported when the exception carries a value of zero or more.
                if (e.DevCode >= 0)
                    p.DevCode = e.DevCode.ToString();
                p.Write();
                return;
            }
            catch (Exception e)
            {
                var p = new Progress();
                p.Status = "FAILURE";
                p.Error = new UnknownErrorException().Code();
                p.Description = e.Message;
                p.Write();
                return;
            }


            var success = new Progress();
            success.Status = "SUCCESS";
            success.Write();
        }

        public static void ReadSetting()
        {
            Init();
            Setting setting;

            var h = new Handle();
            h.Open();
            try {
                h.CheckRXQueue();
                h.Handshake();
                setting = h.ReadSetting();
                setting.ToXML();
            }
            finally
            {
                h.Disconnect();
                h.Close();
            }

        }

        public static void ReadAllData()
        {
            Init();
            Data data;
            SettingGL setting;

            var h = new Handle();
            h.Open();
            try
            {
                h.CheckRXQueue();
                h.Handshake();
                setting = h.ReadSetting();
                // RunCount plus TrackCount gives the expected size used for progress; for example,
                // 3 and 5 give 8.
                Progress.expectedSize = setting.RunCount + setting.TrackCount;
                data = h.ReadAllData();
                data.Model = setting.Model;
                data.Unit = setting.Unit;
            }
            finally
            {
                h.Disconnect();
                h.Close();
            }
            // Decoding happens after the handle is closed. ErrorException passes through, and
            // other exceptions become InvalidDataException with the same message.
            try
            {
                data.Decode();
                data.ToXML();
            }
            catch (ErrorException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new InvalidDataException(e.Message);
            }
        }

        public static void EraseData()
        {
            Init();

            var h = new Handle();
            h.Open();
            try
            {
                h.CheckRXQueue();
                h.Handshake();
                if (Command.File.isAll()) {
                    h.EraseData(-1);
                } else {
                    // Selected file numbers are erased one at a time, highest number first.
                    foreach (int n in from n in Command.File.Number orderby n.Key descending select n.Key) {
                        h.EraseData(n);
                    }
                }
            }
            finally
            {
                h.Disconnect();
                h.Close();
            }
        }

        public static void SetConfig()
        {
            Init();

            var h = new Handle();
            h.Open();
            try
            {
                h.CheckRXQueue();
                h.Handshake();
                h.SetConfig();
            }
            finally
            {
                h.Disconnect();
                h.Close();
            }
        }
    }
}
