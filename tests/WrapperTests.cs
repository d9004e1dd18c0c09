/*
 * Runs whole jobs through Logic.Do against the stub driver, then checks the progress file, the
 * report and the device text file. Each test class instance gets a fresh temporary folder as the
 * current directory, so the exchange files written under DIR land there, and a private copy of the
 * device file named by USBXPRESS_DEVICE. Parallel runs are off because the current directory and
 * that environment variable are shared by the whole process. RuleTests checks the parsing helpers
 * on their own.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;
using CCCWrap;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CCCWrap.Tests
{
    /// <summary>
    /// Runs the wrapper's jobs through Logic.Do in a folder of their own, on a copy of
    /// stubs/device.txt: a model code 1 device with three records.
    /// </summary>
    public class WrapperTests : IDisposable
    {
        /// <summary>
        /// A full settings block for set-config; the bad-value theory shows some of these sit at a
        /// limit, since odometer 999999 passes where 1000000 fails.
        /// </summary>
        const string SETTINGS = @"<product>MSC-CY300</product>
  <settings>
    <unit length=""mile"" temperature=""Fahrenheit"" />
    <timedisplay hour=""12"" date=""DDMMYY"" />
    <time>2027-01-02T03:04:05Z</time>
    <alarm setting=""off"">23:59</alarm>
    <sensor type=""isc"" no=""1""><selected /><wheel>2100</wheel></sensor>
    <sensor type=""isc"" no=""2""><wheel>1990</wheel></sensor>
    <odometer>999999</odometer>
    <totaltime>9999:59</totaltime>
    <altitude><home>99999</home></altitude>
    <sampletime>10</sampletime>
    <sound><hrzone /></sound>
  </settings>";

        readonly string dir = Directory.CreateTempSubdirectory("cccwrap").FullName;
        readonly string device;

        public WrapperTests()
        {
            Directory.SetCurrentDirectory(dir);
            device = Path.Combine(dir, "device.txt");
            // The copy is what the stub reads and rewrites, so erase and set-config leave the
            // built device.txt untouched.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "device.txt"), device);
            Environment.SetEnvironmentVariable("USBXPRESS_DEVICE", device);
        }

        public void Dispose()
        {
            // Leaves the folder before deleting it, so it is no longer the current directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(dir, true);
        }

        /// <summary>Writes the command, runs the wrapper and gives the progress document.</summary>
        static XElement Run(string ns, string body)
        {
            // Every command carries session s1, which the lock file echoes and a cancel file must
            // match.
            File.WriteAllText(".\\ccCmd.$$$", "<command xmlns=\"" + ns + "\"><session>s1</session>" + body + "</command>");
            Logic.Do();
            return XElement.Load(".\\ccProg.$$$");
        }

        static XElement Report()
        {
            return XElement.Load(".\\ccRep.$$$");
        }

        static XElement Element(XElement x, string name)
        {
            return x.Descendants().First(e => e.Name.LocalName == name);
        }

        static string Value(XElement x, string name)
        {
            return Element(x, name).Value;
        }

        static void AssertFailure(string error, XElement progress)
        {
            Assert.Equal("FAILURE", Value(progress, "status"));
            Assert.Equal(error, Value(progress, "error"));
        }

        static void AssertSuccess(XElement progress)
        {
            Assert.Equal("SUCCESS", Value(progress, "status"));
        }

        [Fact]
        public void NoCommandFileFailsWithNoCommand()
        {
            Logic.Do();
            AssertFailure("NoCommand", XElement.Load(".\\ccProg.$$$"));
        }

        [Fact]
        public void UnknownCommandNamespaceFailsWithInvalidCommand()
        {
            // The body is empty, so only the unknown namespace makes this fail.
            AssertFailure("InvalidCommand", Run("http://www.renroto.com/schema/wrapper/command/format/1", ""));
        }

        [Fact]
        public void CancelOfTheRunningSessionSendsCancelPacketAndFailsWithCanceled()
        {
            const string cancel = "<cancel xmlns=\"" + xmlns.cancel.CANCEL + "\"><session>{0}</session></cancel>";
            // A cancel file naming another session is ignored, since Cancel.Check compares it with
            // the running session.
            File.WriteAllText(".\\ccCancel.$$$", string.Format(cancel, "other"));
            AssertSuccess(Run(xmlns.command.GET_STATE, ""));

            // Now the session matches, so the same command stops with Canceled, and the lock file
            // still names s1.
            File.WriteAllText(".\\ccCancel.$$$", string.Format(cancel, "s1"));
            AssertFailure("Canceled", Run(xmlns.command.GET_STATE, ""));
            Assert.Equal("s1", Value(XElement.Load(".\\ccLock.$$$"), "session"));
            // The cancel packet drops the handshake reply that the device had queued.
            uint size = 1, status = 0;
            // The stub reports the queue's byte count, 36 per packet, so zero means no packet is
            // left.
            USBXpress.SLUSBXpressDLL.SI_CheckRXQueue(IntPtr.Zero, ref size, ref status);
            Assert.Equal(0u, size);
        }

        [Fact]
        public void GetStateWithoutDeviceOrWithUnknownModelFailsWithNoDevice()
        {
            // Rewrites the device file so that its model code reads 5, past the two entries of
            // CCModel.Models, which GetInstance turns into NoDevice.
            File.WriteAllText(device, File.ReadAllText(device).Replace("52 00 01 00 00", "52 00 05 00 00"));
            AssertFailure("NoDevice", Run(xmlns.command.GET_STATE, ""));

            // With the variable cleared, the stub counts no devices.
            Environment.SetEnvironmentVariable("USBXPRESS_DEVICE", null);
            AssertFailure("NoDevice", Run(xmlns.command.GET_STATE, ""));
        }

        [Fact]
        public void GetStateReportsTheDeviceSettings()
        {
            AssertSuccess(Run(xmlns.command.GET_STATE, ""));
            var report = Report();
            Assert.Equal(xmlns.report.GET_STATE, report.Name.NamespaceName);
            Assert.Equal("MSC-CY300", Value(report, "product"));
            var unit = Element(report, "unit");
            Assert.Equal("kilometer", (string)unit.Attribute("length"));
            Assert.Equal("Celsius", (string)unit.Attribute("temperature"));
            Assert.Equal("2026-12-13T11:47:30Z", Value(report, "time"));
            Assert.Equal("7:30", Value(report, "alarm"));
            Assert.Equal("on", (string)Element(report, "alarm").Attribute("setting"));
            var sensors = report.Descendants().Where(e => e.Name.LocalName == "sensor").ToList();
            Assert.Equal(new[] { "2096", "2050" }, sensors.Select(s => Value(s, "wheel")));
            Assert.Equal(new[] { false, true }, sensors.Select(s => s.Elements().Any(e => e.Name.LocalName == "selected")));
            Assert.Equal("12345", Value(report, "odometer"));
            Assert.Equal("345:05", Value(report, "totaltime"));
            Assert.Equal("120", Value(report, "home"));
            Assert.Equal("3", Value(report, "sampletime"));
            Assert.Equal(new[] { "button" }, Element(report, "sound").Elements().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void SetConfigWritesTheSettingsToTheDevice()
        {
            AssertSuccess(Run(xmlns.command.SET_CONFIG, SETTINGS));

            AssertSuccess(Run(xmlns.command.GET_STATE, ""));
            var settings = Element(Report(), "settings");
            // Wraps SETTINGS in the get-state report namespace so its elements match the report's,
            // then takes the last child, the settings element, to compare the round trip as exact
            // text.
            var expected = XElement.Parse("<command xmlns=\"" + xmlns.report.GET_STATE + "\">" + SETTINGS + "</command>").Elements().Last();
            Assert.Equal(expected.ToString(SaveOptions.DisableFormatting), settings.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Each case breaks one value: a second selected sensor, a wheel of 99, an unknown product,
        /// hour 13, sample time 4, an odometer past 999999, a two-digit year, or totaltime removed,
        /// which Text reports as missing.
        /// </summary>
        [Theory]
        [InlineData("<wheel>1990</wheel>", "<selected /><wheel>1990</wheel>")]
        [InlineData("<wheel>1990</wheel>", "<wheel>99</wheel>")]
        [InlineData("MSC-CY300", "MSC-CY400")]
        [InlineData("hour=\"12\"", "hour=\"13\"")]
        [InlineData("<sampletime>10</sampletime>", "<sampletime>4</sampletime>")]
        [InlineData("<odometer>999999</odometer>", "<odometer>1000000</odometer>")]
        [InlineData("<time>2027-01-02T03:04:05Z</time>", "<time>27-01-02T03:04:05Z</time>")]
        [InlineData("<totaltime>9999:59</totaltime>", "")]
        public void SetConfigWithABadValueFailsWithInvalidCommandAndLeavesTheDevice(string value, string bad)
        {
            // The stub saves the device file only on an erase or on a write packet with a matching
            // checksum, so unchanged text shows nothing was written.
            var before = File.ReadAllText(device);
            AssertFailure("InvalidCommand", Run(xmlns.command.SET_CONFIG, SETTINGS.Replace(value, bad)));
            Assert.Equal(before, File.ReadAllText(device));
        }

        [Fact]
        public void GetDataReportsTheSelectedRecord()
        {
            // Only record 2 is asked for, so the other two must not appear.
            AssertSuccess(Run(xmlns.command.GET_DATA, "<file>2</file>"));
            var report = Report();
            Assert.Equal(xmlns.report.GET_DATA, report.Name.NamespaceName);
            Assert.Equal("MSC-CY300", Value(report, "product"));
            Assert.Equal("kilometer", (string)Element(report, "unit").Attribute("length"));
            var file = Assert.Single(report.Elements(), e => e.Name.LocalName == "file");
            Assert.Equal("2", (string)file.Attribute("no"));
            // Attributes are joined in the order ToXML writes them; the second sample lacks time
            // and position, so its metadata and GPS flags are false.
            var samples = file.Elements().Select(s => string.Join(" ", s.Attributes())).ToList();
            Assert.Equal(new[] {
                "no=\"1\" time=\"2026-12-01T08:30:00Z\" rate=\"3\" distance=\"12.35\" speed=\"25.3\" hrm=\"142\" cad=\"88\" pow=\"210\" altitude=\"-12.5\" latitude=\"-35.502500\" longitude=\"-139.750000\"",
                "no=\"2\" rate=\"3\" distance=\"12.40\" speed=\"24.9\" hrm=\"140\" cad=\"86\" pow=\"205\" altitude=\"-13\"",
            }, samples);
        }

        [Fact]
        public void EraseDataKeepsOnlyTheRecordsNotNamed()
        {
            // Comment lines are dropped here because the stub's Save writes only packets back.
            var packets = File.ReadAllLines(device).Where(l => !l.StartsWith("#")).ToList();
            // Records 1 and 3 go, and the expected text skips four lines: the settings packet and
            // record 1's three packets.
            AssertSuccess(Run(xmlns.command.ERASE_DATA, "<file>1</file><file>3</file>"));
            // The settings packet, then what was record 2: its header and two samples.
            Assert.Equal(packets.Take(1).Concat(packets.Skip(4).Take(3)), File.ReadAllLines(device));

            // A file value that is neither all nor a number fails with InvalidCommand.
            AssertFailure("InvalidCommand", Run(xmlns.command.ERASE_DATA, "<file>last</file>"));
        }
    }

    public class RuleTests
    {
        /// <summary>
        /// The failing cases are hour 24 over the maximum of 23, minutes 60 outside [0-5][0-9], and
        /// no colon at all.
        /// </summary>
        [Theory]
        [InlineData("23:59", 23, true)]
        [InlineData("24:00", 23, false)]
        [InlineData("7:60", 23, false)]
        [InlineData("730", 23, false)]
        public void HourMinTakesHoursUpToTheMaximumAndMinutesUpTo59(string text, int maxHour, bool valid)
        {
            if (valid)
            {
                var hm = new HourMin(text, maxHour);
                // Rebuilding the text with two-digit minutes shows that both fields were read.
                Assert.Equal(text, hm.Hour + ":" + hm.Min.ToString("D2"));
            }
            else
            {
                Assert.Throws<XmlException>(() => new HourMin(text, maxHour));
            }
        }

        [Fact]
        public void DateTimeExReadsBcdAndRefusesWhatIsNoDate()
        {
            // Start 1 skips the leading zero byte, and 2024 is a leap year, so February 29 exists.
            Assert.Equal("2024-02-29T23:59:58Z", new DateTimeEx(new byte[] { 0, 0x24, 0x02, 0x29, 0x23, 0x59, 0x58 }, 1).ToString());
            // February 29 of 2025 doesn't exist, so DateTime throws.
            Assert.ThrowsAny<Exception>(() => new DateTimeEx(new byte[] { 0x25, 0x02, 0x29, 0x23, 0x59, 0x58 }, 0));
            // The low half 0x0A of the month byte is no decimal digit, so this throws
            // FormatException.
            Assert.ThrowsAny<Exception>(() => new DateTimeEx(new byte[] { 0x24, 0x0A, 0x01, 0x00, 0x00, 0x00 }, 0));
        }

        [Fact]
        public void SetNibbleNumberWritesEveryDigitSoBcdReadsItBack()
        {
            var packet = new Packet();
            // Nibble 2 is the high half of byte 1, the byte that BCD is given here, and the four
            // nibbles are the digits 1, 2, 3, 4.
            packet.SetNibbleNumber(2, 4, 0x1234);
            Assert.Equal(1234, packet.BCD(1, 4));
        }

        [Fact]
        public void PowerBalanceTakesBit7AsTheSide()
        {
            // 0xB2 is 0x32 with bit 7 set, so only that bit differs between the two.
            Assert.Equal("left", new PowerBalance(0x32).Side);
            Assert.Equal("right", new PowerBalance(0xB2).Side);
        }
    }
}
