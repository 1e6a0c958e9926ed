/*
 * Tests IxvoVexScale as a script host sees it: which scales its configuration creates, what it
 * does without a config file or with a malformed one, its reading store with count and age limits,
 * stale-reading blanking, unit conversion, patient data checks, About text, status events and the
 * COM safety interface. A final test checks that HOScaleConfig writes its settings and ScaleList
 * and reads them back. Most tests write a config with CreateControl and feed a serial scale
 * through files dropped at a path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;

namespace TalveTro.Tests
{
    /// <summary>The control as a script host uses it: settings, scales, the reading store, units and status.</summary>
    public class IxvoVexScaleTests : ScaleTest
    {
        [Theory]
        [InlineData("False", "1")]
        [InlineData("True", "2")]
        public void CreatesTheConfiguredScales_SimulatedOnlyWhenAllowed(string allowSimulated, string scalesPresent)
        {
            // Three entries: a file-fed serial scale, a simulated scale and an unknown type. The
            // expected counts of 1 and 2 show the unknown type is never created and the simulated
            // one only when allowed.
            string scaleList = "<ScaleList><Scale Type='ScaleSerialPort' File='" + Path.Combine(TempFolder, "in") + "' Baud='9600' />"
                + "<Scale Type='ScaleSimulated' SecondsBetweenReadings='60' /><Scale Type='Unknown' /></ScaleList>";
            IxvoVexScale control = CreateControl(scaleList, "AllowSimulatedScale", allowSimulated);

            Assert.Equal(scalesPresent, control.AboutInfo()["Scales Present"]);
            Assert.Equal(ConfigPath, control.AboutInfo()["Config"]);
        }

        [Fact]
        public void WithoutAConfigFile_TheEmbeddedDefaultGivesNoScales()
        {
            // No config file exists here, because the base constructor deleted it, so the embedded
            // default applies.
            IxvoVexScale control = Keep(new IxvoVexScale());

            Assert.Equal("0", control.AboutInfo()["Scales Present"]);
            Assert.Equal(ScaleErrors.NoScaleInstalled, control.CurrentReading().Error);
            Assert.Equal(30, control.KeepLatestReadingForSeconds);
        }

        [Fact]
        public void WithAMalformedConfigFile_TheControlWorksWithNoScales()
        {
            // An unclosed root element; the constructor must still succeed and give zero scales.
            File.WriteAllText(ConfigPath, "<configuration>");
            IxvoVexScale control = new IxvoVexScale();

            Assert.Equal("0", control.AboutInfo()["Scales Present"]);
            Assert.Empty(control.AllReadings());
            // Disposed directly because this control was not registered with Keep.
            control.Dispose();
        }

        [Fact]
        public void ReadingsAreStoredUpToTheLimit_RepeatsAndEmptyReadingsAreNotReported()
        {
            string input = Path.Combine(TempFolder, "in");
            IxvoVexScale control = CreateControl(FileScale(input));
            var readings = Readings(control);
            // The limit is set before any input arrives, so the store never holds more than two
            // readings.
            control.MaximumReadingsToKeep = 2;

            // Sends five readings in order: 100, 100 again, an all-zero weight and height, 101,
            // then EscReading at 150.5. The repeat and the all-zero reading raise no event, so
            // three events arrive. The store of two keeps 101 and 150.5.
            DropFile(input, E + "R" + E + "W100" + E + "Nm" + E + "E" + E + "R" + E + "W100" + E + "Nm" + E + "E"
                + E + "R" + E + "W0" + E + "H0" + E + "Nm" + E + "E" + E + "R" + E + "W101" + E + "Nm" + E + "E" + EscReading);
            WaitFor(() => readings.Count == 3);
            // Waits a little longer so any extra event would arrive before the exact sequence is
            // checked.
            Thread.Sleep(200);

            Assert.Equal(new[] { 100f, 101f, 150.5f }, readings.Select(r => r.Weight));
            Assert.Equal(new[] { 101f, 150.5f }, control.AllReadings().Select(r => r.Weight));

            control.ClearReadings();
            // After clearing, the store holds a single ScaleOffNoReading entry rather than being
            // empty.
            Assert.Equal(ScaleErrors.ScaleOffNoReading, control.AllReadings().Single().Error);

            // With an age limit of 1 second, that entry has expired by the time 1.1 seconds have
            // passed.
            control.MaximumSecondsToKeepReadings = 1;
            Thread.Sleep(1100);
            Assert.Empty(control.AllReadings());
            Assert.Throws<ArgumentOutOfRangeException>(() => control.MaximumReadingsToKeep = 0);
        }

        [Fact]
        public void AStaleReadingIsBlanked()
        {
            // With keepLatestReadingForSeconds set to 1, the reading must be replaced by
            // ScaleOffNoReading within 3 seconds.
            IxvoVexScale control = ControlWithReading("keepLatestReadingForSeconds", "1");
            Assert.Equal(150.5f, control.CurrentReading().Weight);

            WaitFor(() => control.CurrentReading().Error == ScaleErrors.ScaleOffNoReading, 3000);
        }

        [Fact]
        public void ReadingsArriveInTheUnitsRequired()
        {
            IxvoVexScale control = ControlWithReading("unitsRequired", "Metric");

            ScaleReading sr = control.CurrentReading();
            // 150.5 lb × 0.45359237 = 68.2657 kg, compared to 3 decimals; 65 in × 2.54 = 165.1 cm.
            Assert.Equal(68.266f, sr.Weight, 3);
            Assert.Equal(WeightUnits.Kg, sr.WeightUnit);
            Assert.Equal(165.1f, sr.Height, 2);
            Assert.Equal(HeightUnits.Cm, sr.HeightUnit);

            // Changing UnitsRequired converts the current reading again; Imperial gives back 150.5
            // lb and 65 in.
            control.UnitsRequired = ScaleUnits.Imperial;
            Assert.Equal(150.5f, control.CurrentReading().Weight, 2);
            Assert.Equal(65f, control.CurrentReading().Height, 1);
            Assert.Equal(HeightUnits.In, control.CurrentReading().HeightUnit);

            control.UnitsRequired = ScaleUnits.ScaleSupplied;
            Assert.Equal(WeightUnits.Lb, control.CurrentReading().WeightUnit);
        }

        /// <summary>A control whose recorded-input scale has delivered EscReading.</summary>
        IxvoVexScale ControlWithReading(params string[] settings)
        {
            string input = Path.Combine(TempFolder, "in");
            IxvoVexScale control = CreateControl(FileScale(input), settings);
            var readings = Readings(control);
            DropFile(input, EscReading);
            // Returns only after the first NoError reading, so callers can read it at once.
            WaitFor(() => readings.Any(r => r.Error == ScaleErrors.NoError));
            return control;
        }

        [Fact]
        public void SetPatientData_RefusesANullReadingOrPatient()
        {
            IxvoVexScale control = CreateControl(FileScale(Path.Combine(TempFolder, "in")));

            // A null reading, a null patient ID and the ID "0000" each throw
            // ArgumentNullException; "1234" is accepted.
            Assert.Throws<ArgumentNullException>(() => control.SetPatientData(null));
            Assert.Throws<ArgumentNullException>(() => control.SetPatientData(new ScaleReading(null, 70f, ScaleUnits.Metric)));
            Assert.Throws<ArgumentNullException>(() => control.SetPatientData(new ScaleReading("0000", 70f, ScaleUnits.Metric)));
            control.SetPatientData(new ScaleReading("1234", 70f, ScaleUnits.Metric));
        }

        [Fact]
        public void AboutListsPathVersionConfigAndEachScale()
        {
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleSimulated' SecondsBetweenReadings='60' MaximumReadingsToSend='0' /></ScaleList>",
                "AllowSimulatedScale", "True");

            // Each About entry is a "key:value" line; empty lines are dropped.
            string[] lines = control.About().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.EndsWith("TalveTro.dll", lines[0]);
            Assert.StartsWith("EXE Path:file:", lines[0]);
            // Per-scale lines take the form "Scale N:key:value", and seconds are shown with four
            // decimals.
            Assert.Equal(new[] { "Version:1.0.0.0", "Config:" + ConfigPath, "Scales Present:1", "Scale 0:Scale:ScaleSimulated",
                "Scale 0:MaximumReadingsToSend:0", "Scale 0:SecondsBetweenReadings:60.0000" }, lines.Skip(1));
        }

        [Fact]
        public void StatusCarriesMessagesAndExceptions()
        {
            // The USB scale is configured before any USB input is attached, so the count change
            // from 0 to 1 is reported.
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleUSBProPlus' /></ScaleList>");
            var updates = new System.Collections.Concurrent.ConcurrentQueue<Tuple<string, string>>();
            var changes = new System.Collections.Concurrent.ConcurrentQueue<ScaleStatusArgs>();
            control.StatusUpdate += (message, exception) => updates.Enqueue(Tuple.Create(message, exception));
            control.StatusChanged += (sender, e) => changes.Enqueue(e);

            AttachUsbScale();
            // Waiting for the 9600 message ensures the bytes arrive after the port is set up.
            WaitFor(() => updates.Any(u => u.Item1 == "USB[0] Set baud rate to 9600 OK"));
            // The unit "x" is unknown, which makes decoding throw a ScaleException.
            UsbSends(E + "R" + E + "W150" + E + "Nx" + E + "E");
            WaitFor(() => updates.Any(u => u.Item2 != null && u.Item2.Contains("ScaleException")));

            Assert.Contains(updates, u => u.Item1.StartsWith("USB Scales changed from 0 to 1") && u.Item2 == null);
            // For exceptions, StatusUpdate passes a null message and the exception text;
            // StatusChanged carries the exception object itself.
            Assert.Contains(updates, u => u.Item1 == null && u.Item2.Contains("ScaleException: Unknown value [x] for ScaleUnits"));
            Assert.Contains(changes, e => e.ExceptionThrown is ScaleException && e.Message == null);
        }

        [Fact]
        public void IsSafeForUntrustedCallersAndData()
        {
            IObjectSafety safety = CreateControl("<ScaleList />");
            Guid iid = typeof(ICOMIxvoVexScale).GUID;

            // Expects a return of 0 and 3 for both the supported and the enabled options, for the
            // ICOMIxvoVexScale interface ID.
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref iid, out int supported, out int enabled));
            Assert.Equal(3, supported);
            Assert.Equal(3, enabled);
            Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref iid, 3, 3));
        }

        [Fact]
        public void HOScaleConfig_SavedSettingsAndScaleListReadBack()
        {
            // Nothing is on disk, so these are the built-in defaults: 86400 seconds, dump
            // switching on, simulated scales off.
            HOScaleConfig config = new HOScaleConfig();
            Assert.False(File.Exists(ConfigPath));
            Assert.Equal(86400, config.maximumSecondsToKeepReadings);
            Assert.True(config.DumpProtocolSwitching);
            Assert.False(config.AllowSimulatedScale);

            config.maximumReadingsToKeep = 12;
            config.maximumSecondsToKeepReadings = 34;
            config.keepLatestReadingForSeconds = 56;
            // A null unitsRequired reads back as "ScaleSupplied".
            config.unitsRequired = null;
            config.DumpProtocolSwitching = false;
            XmlDocument scaleList = new XmlDocument();
            scaleList.LoadXml("<ScaleList><Scale Type='ScaleSerialPort' Com='/dev/ttyS1' Baud='2400' /></ScaleList>");
            config.ScaleList = scaleList;
            config.Save();

            HOScaleConfig read = new HOScaleConfig(ConfigPath);
            Assert.Equal(12, read.maximumReadingsToKeep);
            Assert.Equal(34, read.maximumSecondsToKeepReadings);
            Assert.Equal(56, read.keepLatestReadingForSeconds);
            Assert.Equal("ScaleSupplied", read.unitsRequired);
            Assert.False(read.DumpProtocolSwitching);
            // eventLogSource is never set here, so "IxvoVex" is what reads back.
            Assert.Equal("IxvoVex", read.eventLogSource);
            Assert.Equal(scaleList.DocumentElement.OuterXml, read.ScaleList.DocumentElement.OuterXml);

            // A non-numeric value makes maximumReadingsToKeep fall back to its default of 300.
            read.AppSettingSet("maximumReadingsToKeep", "many");
            Assert.Equal(300, read.maximumReadingsToKeep);
        }
    }
}
