/*
 * Feeds scales through socat serial lines, files dropped at a path and a file-backed USB input,
 * and checks the readings that come out. Some tests drive the ESC and STX protocol parsers
 * directly. Others check the switch from ESC to STX when suspect bytes arrive, with the port
 * moving to 2400 and a dump file written. One test checks that a USB scale shuts its threads down
 * when Configure and Dispose interrupt its setup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace TalveTro.Tests
{
    /// <summary>Scales on serial lines, recorded files and USB, and the protocols they speak.</summary>
    public class ScaleInputTests : ScaleTest
    {
        /// <summary>
        /// The ASCII start-of-text byte that begins each STX frame.
        /// </summary>
        const string STX = "\u0002";

        [Fact]
        public void EscReadingOverASerialLine()
        {
            IxvoVexScale control = SerialScale(9600, out Stream scaleEnd);
            var readings = Readings(control);

            Send(scaleEnd, EscReading);
            WaitFor(() => readings.Any(r => r.Error == ScaleErrors.NoError));

            // All of EscReading's fields arrive unconverted, in pounds and inches.
            ScaleReading sr = control.CurrentReading();
            Assert.Equal("1234", sr.PatientID);
            Assert.Equal(150.5f, sr.Weight);
            Assert.Equal(WeightUnits.Lb, sr.WeightUnit);
            Assert.Equal(65f, sr.Height);
            Assert.Equal(HeightUnits.In, sr.HeightUnit);
            Assert.Equal(25.1f, sr.BMI);
        }

        [Fact]
        public void StxReadingsOverASerialLineAt2400()
        {
            IxvoVexScale control = SerialScale(2400, out Stream scaleEnd);
            var readings = Readings(control);

            // Four STX frames, each a flag byte, two zero bytes and an ASCII number. The second
            // frame ends at the next STX rather than at a CR. The asserts expect the flags 0x02,
            // 0x01, 0x31 and 0x50 to give Kg, Lb, a negative Lb and an Overload with NoWeight.
            Send(scaleEnd, STX + "\u0002\0\0" + "70.5\r" + STX + "\u0001\0\0" + "155.2" + STX + "\u0031\0\0" + "12.5\r" + STX + "\u0050\0\0" + "0.0\r");
            WaitFor(() => readings.Count == 4);

            Assert.Equal(new[] { 70.5f, 155.2f, -12.5f, 0f }, readings.Select(r => r.Weight));
            Assert.Equal("Kg Lb Lb NoWeight", string.Join(" ", readings.Select(r => r.WeightUnit)));
            Assert.Equal(ScaleErrors.Overload, readings.Last().Error);
        }

        /// <summary>A control with one serial scale on a socat line, once its port has had time to open.</summary>
        IxvoVexScale SerialScale(int baud, out Stream scaleEnd)
        {
            string port = StartSerialLine(out scaleEnd);
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleSerialPort' Com='" + port + "' Baud='" + baud + "' /></ScaleList>");
            // Gives the control time to open the port before the test sends anything.
            Thread.Sleep(500);
            return control;
        }

        [Fact]
        public void SerialInputSwitchedToStxBySuspectBytes_SetsItsPortTo2400()
        {
            string port = StartSerialLine(out Stream scaleEnd);
            // Starts in the ESC protocol; Init must precede Listen, and StopListening runs at
            // cleanup.
            ScaleInputSerialPort input = new ScaleInputSerialPort(port, ScaleProtocolType.EscProtocol);
            var readings = new System.Collections.Concurrent.ConcurrentQueue<ScaleReading>();
            input.ReadingChanged += (sender, e) => readings.Enqueue(e.Reading);
            input.Init();
            input.Listen();
            Keep(new Disposer(input.StopListening));
            // stty reports the port's actual speed, which starts at 9600.
            WaitFor(() => Run("stty", "-F " + port + " speed").Trim() == "9600");

            // Twenty STX frames are suspect bytes to the ESC parser. The input switches to STX and
            // sets the port to 2400, after which a new frame decodes to 71.5.
            Send(scaleEnd, string.Concat(Enumerable.Repeat(STX + "\u0002\0\0" + "70.5\r", 20)));
            WaitFor(() => Run("stty", "-F " + port + " speed").Trim() == "2400");
            Send(scaleEnd, STX + "\u0002\0\0" + "71.5\r");
            WaitFor(() => readings.Any(r => r.Weight == 71.5f));
        }

        [Fact]
        public void ReadingsWithADecimalPoint_ReadTheSameUnderACommaCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, yet "25.1" and "70.5" must still parse
            // with a point.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(25.1f, new ScaleProtocolEsc().BytesToScaleReading(Bytes(EscReading)).BMI);
                Assert.Equal(70.5f, new ScaleProtocolStx().BytesToScaleReading(Bytes("\u0002\0\0" + "70.5")).Weight);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData(0x70, ScaleErrors.MinusWeightUnder0)]
        [InlineData(0x60, ScaleErrors.ZeroCountsTooLow)]
        [InlineData(0x40, ScaleErrors.LowBattery)]
        public void StxErrorFlags(int flags, ScaleErrors error)
        {
            Assert.Equal(error, new ScaleProtocolStx().BytesToScaleReading(new byte[] { (byte)flags, 0, 0, (byte)'1' }).Error);
        }

        [Fact]
        public void StxWaitsForTheReadingEnd_AndReportsSuspectBytes()
        {
            ScaleProtocolStx protocol = new ScaleProtocolStx();
            var readings = new List<ScaleReading>();
            var suspect = new List<string>();
            protocol.ReadingChanged += (sender, e) => readings.Add(e.Reading);
            protocol.SuspectByteStream += (sender, e) => suspect.Add(e.Message);

            // A complete frame with no CR and no following STX returns 0 and raises no reading.
            // The 30 bytes without any terminator return 0 and raise one suspect message.
            Assert.Equal(0, protocol.ScanForReadingEnd(Bytes(STX + "\u0001\0\0150.5").ToList()));
            Assert.Empty(readings);
            Assert.Equal(0, protocol.ScanForReadingEnd(Bytes("garbage without any terminator").ToList()));
            Assert.Equal(new[] { "No STX reading end found after 30 bytes" }, suspect);
        }

        [Fact]
        public void EachFileDroppedAtThePathIsReadOnce()
        {
            string input = Path.Combine(TempFolder, "in");
            IxvoVexScale control = CreateControl(FileScale(input));
            var readings = Readings(control);

            // The first file ends in the middle of a reading, and the second begins by closing it,
            // so parser state carries across files.
            DropFile(input, E + "R" + E + "W80" + E + "Nm");
            DropFile(input, E + "E" + EscReading);
            WaitFor(() => readings.Count == 2);
            // Each file is deleted once read, which lets DropFile place the next one.
            WaitFor(() => !File.Exists(input));

            Assert.Equal(new[] { 80f, 150.5f }, readings.Select(r => r.Weight));
            Assert.Equal("Kg Lb", string.Join(" ", readings.Select(r => r.WeightUnit)));
        }

        [Fact]
        public void UsbScale_SwitchesToStxOnSuspectBytes_AndDumpsThem()
        {
            AttachUsbScale();
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleUSBProPlus' /></ScaleList>");
            var readings = Readings(control);
            var status = new System.Collections.Concurrent.ConcurrentQueue<string>();
            control.StatusUpdate += (message, exception) => status.Enqueue(message);

            UsbSends(EscReading);
            WaitFor(() => readings.Any(r => r.Weight == 150.5f));
            // Twenty STX frames make the ESC parser give up, and the USB port is set to 2400.
            UsbSends(string.Concat(Enumerable.Repeat(STX + "\u0002\0\0" + "70.5\r", 20)));
            WaitFor(() => status.Contains("USB[0] Set baud rate to 2400 OK"));
            UsbSends(STX + "\u0002\0\0" + "71.5\r");
            WaitFor(() => readings.Any(r => r.Weight == 71.5f));

            Assert.Contains(status, m => m != null && m.StartsWith("Switching EscProtocol:No ESC reading end found"));
            Assert.Contains("StxProtocol", control.About());
            // Exactly one new dump file must exist, holding a hex line of the bytes.
            string dump = File.ReadAllText(DumpFiles().Single());
            Assert.Contains("00000000   45 02 02 00 00 37 30 2E 35  0D", dump);
        }

        [Fact]
        public void WithoutDumpProtocolSwitching_NoDumpIsWritten()
        {
            AttachUsbScale();
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleUSBProPlus' /></ScaleList>", "DumpProtocolSwitching", "False");
            var status = new System.Collections.Concurrent.ConcurrentQueue<string>();
            control.StatusUpdate += (message, exception) => status.Enqueue(message);
            string[] dumps = DumpFiles();

            // 151 bytes with no ESC terminator also trigger the switch, but with dumping off the
            // set of dump files stays the same.
            UsbSends(new string('x', 151));
            WaitFor(() => status.Contains("USB[0] Set baud rate to 2400 OK"));

            Assert.Equal(dumps, DumpFiles());
        }

        /// <summary>An ESC reading with an unknown unit, an STX reading too short for its flags.</summary>
        [Theory]
        [InlineData(ScaleProtocolType.EscProtocol, E + "R" + E + "W90" + E + "Nq" + E + "E" + EscReading, 150.5f)]
        [InlineData(ScaleProtocolType.StxProtocol, STX + "\u0002\0\r" + STX + "\u0002\0\0" + "70.5\r", 70.5f)]
        public void ABadReading_IsReportedAndTheNextReadingStillArrives(ScaleProtocolType type, string bytes, float weight)
        {
            iScaleProtocol protocol = type == ScaleProtocolType.EscProtocol ? (iScaleProtocol)new ScaleProtocolEsc() : new ScaleProtocolStx();
            var readings = new List<ScaleReading>();
            var errors = new List<Exception>();
            protocol.ReadingChanged += (sender, e) => readings.Add(e.Reading);
            protocol.StatusChanged += (sender, e) => errors.Add(e.ExceptionThrown);

            // Expects the index of the final byte, bytes.Length - 1; a bad reading is reported
            // through StatusChanged and the reading after it still arrives.
            Assert.Equal(bytes.Length - 1, protocol.ScanForReadingEnd(Bytes(bytes).ToList()));

            Assert.Equal(weight, readings.Single().Weight);
            Assert.IsType<ScaleException>(errors.Single());
        }

        [Theory]
        [InlineData("USB Scales changed")]
        [InlineData("Starting Listening")]
        public void UsbScale_StoppedByConfigureWhileItsPortsAreSetUp_StopsCleanly(string settingUp)
        {
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleUSBProPlus' /></ScaleList>");
            ManualResetEvent reached = new ManualResetEvent(false);
            control.StatusChanged += (sender, e) =>
            {
                // Blocks the scale's setup for 300 ms at the chosen message, so Configure and
                // Dispose land while the ports are being set up.
                if (e.Message != null && e.Message.StartsWith(settingUp)) { reached.Set(); Thread.Sleep(300); }
            };
            AttachUsbScale();
            Assert.True(reached.WaitOne(5000));

            control.Configure();
            System.Windows.Forms.Application.OpenForms[0].Close();
            control.Dispose();

            // Linux lists each thread's name under /proc/self/task; no thread whose name starts
            // with "ScaleOnUSBPort" may remain after 2 seconds.
            WaitFor(() => !Directory.GetFiles("/proc/self/task").Any(task => File.ReadAllText(task + "/comm").StartsWith("ScaleOnUSBPort")), 2000);
        }
    }
}
