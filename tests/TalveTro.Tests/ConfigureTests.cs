/*
 * Exercises the simulated scale, the configuration dialog that Configure opens, the dialog's
 * auto-detect steps, and a build with DLL_SWITCH defined. Each test writes a configuration through
 * CreateControl and opens the dialog with OpenDialog. It then drives the dialog's controls by name
 * through Find. Finally it checks the saved configuration file, the ConfigurationComplete values
 * and the settings the control reloaded. The auto-detect tests call AutoDetect with explicit steps
 * and then inspect the dialog's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TalveTro.Tests
{
    /// <summary>The simulated scale, the configuration dialog, its auto-detect wizard and the DLL_SWITCH build.</summary>
    public class ConfigureTests : ScaleTest
    {
        /// <summary>
        /// The tests start no serial line for this port; it only appears as an existing entry in
        /// configurations.
        /// </summary>
        const string OtherPort = "/dev/ttyUSB8";

        [Fact]
        public void SimulatedScaleSendsAtMostMaximumReadingsToSend()
        {
            // Simulated scales are created only when AllowSimulatedScale is True; this one sends 2
            // readings 0.1 seconds apart.
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleSimulated' MaximumReadingsToSend='2' SecondsBetweenReadings='0.1' /></ScaleList>",
                "AllowSimulatedScale", "True");

            // A separate simulated scale with its own limit of 1, kept so it is disposed when the
            // test ends.
            ScaleSimulated scale = Keep(new ScaleSimulated { MaximumReadingsToSend = 1 });
            ScaleReading sent = null;
            scale.ReadingChanged += (sender, e) => sent = e.Reading;
            scale.SetDateTime(DateTime.Now);
            // One second is far longer than two readings 0.1 seconds apart, so the control's scale
            // has had time to exceed its limit if it were going to.
            Thread.Sleep(1000);

            // Only NoError readings count, because the store can also hold error entries.
            ScaleReading[] readings = control.AllReadings().Where(r => r.Error == ScaleErrors.NoError).ToArray();
            Assert.Equal(2, readings.Length);
            // Checks at least 90 ms rather than 100, leaving 10 ms of slack below the configured
            // spacing.
            Assert.True(readings[1].Recieved - readings[0].Recieved >= TimeSpan.FromMilliseconds(90));
            // The reading passed to ReadingChanged must be the same object that CurrentReading
            // returns.
            Assert.Same(sent, scale.CurrentReading());
        }

        [Fact]
        public void Apply_SavesTheDialogsSettingsAndReloadsTheScales()
        {
            string port = "/dev/ttyUSB9";
            // The line must exist as a device before the dialog lists ports; otherwise setting
            // cboPort's SelectedItem to it would select nothing.
            StartSerialLine(port, out Stream scaleEnd);
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleSerialPort' Com='" + OtherPort + "' Baud='9600' /></ScaleList>",
                "AllowSimulatedScale", "True");
            // Collects each value the event carries, so the later assertion proves it fired
            // exactly once.
            var completed = new List<bool>();
            control.ConfigurationComplete += completed.Add;

            frmConfig dialog = OpenDialog(control, false);
            // 300 is the default, because this configuration does not set maximumReadingsToKeep.
            Assert.Equal(300, dialog.maximumReadingsToKeep);
            // The row's subitems are the port and the baud, joined here by a space.
            Assert.Equal(OtherPort + " 9600", string.Join(" ", Find<ListView>(dialog, "lvSerialScales").Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
            // Visible because AllowSimulatedScale is True; compare the hidden box when it is not
            // set.
            Assert.True(Find<CheckBox>(dialog, "chkSimulatedScales").Visible);

            Find<NumericUpDown>(dialog, "numMaximumReadingsToKeep").Value = 42;
            Find<ComboBox>(dialog, "cboUnitsRequired").SelectedItem = "Metric";
            Find<ListView>(dialog, "lvSerialScales").Items[0].Selected = true;
            Find<Button>(dialog, "btnRemove").PerformClick();
            Find<Button>(dialog, "btnAdd").PerformClick();
            Find<ComboBox>(dialog, "cboPort").SelectedItem = port;
            ComboBox models = Find<ComboBox>(dialog, "cboBaudRate");
            // cboBaudRate holds ScaleModel items; choosing the one named "<STX>" is saved as Baud
            // 2400.
            models.SelectedItem = models.Items.Cast<frmConfig.ScaleModel>().Single(m => m.ModelName == "<STX>");
            Find<Button>(dialog, "btnAddOK").PerformClick();
            Find<CheckBox>(dialog, "chkUSBProPlus").Checked = true;
            Find<CheckBox>(dialog, "chkSimulatedScales").Checked = true;
            Find<Button>(dialog, "btnOK").PerformClick();

            Assert.Equal(new[] { true }, completed);
            HOScaleConfig saved = new HOScaleConfig(ConfigPath);
            Assert.Equal(42, saved.maximumReadingsToKeep);
            Assert.Equal("Metric", saved.unitsRequired);
            // The saved list puts the USB scale first, then the simulated one, then the serial
            // scales.
            Assert.Equal("<ScaleList><Scale Type=\"ScaleUSBProPlus\" /><Scale Type=\"ScaleSimulated\" /><Scale Type=\"ScaleSerialPort\" Com=\"" + port + "\" Baud=\"2400\" /></ScaleList>",
                saved.ScaleList.DocumentElement.OuterXml);
            // The control reloaded three scales; the simulated one counts because
            // AllowSimulatedScale is still True.
            Assert.Equal("3", control.AboutInfo()["Scales Present"]);
            Assert.Equal(42, control.MaximumReadingsToKeep);
            Assert.Equal(ScaleUnits.Metric, control.UnitsRequired);
        }

        [Fact]
        public void ClosingWithoutApply_SavesNothing()
        {
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleSerialPort' Com='" + OtherPort + "' Baud='2400' /></ScaleList>");
            // The event source cannot be created, as for a user without the rights to.
            File.WriteAllText(Path.Combine(TempFolder, "eventlog"), "");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(TempFolder, "eventlog", "logs"));
            Keep(new Disposer(() => Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null)));
            // A byte snapshot taken before the dialog opens, so any write during Cancel shows up.
            byte[] config = File.ReadAllBytes(ConfigPath);
            var completed = new List<bool>();
            control.ConfigurationComplete += completed.Add;

            frmConfig dialog = OpenDialog(control, false);
            // Hidden because this configuration does not set AllowSimulatedScale.
            Assert.False(Find<CheckBox>(dialog, "chkSimulatedScales").Visible);
            // Sets the field directly; the later check of 300 shows that Cancel discards it.
            dialog.maximumReadingsToKeep = 42;
            Find<Button>(dialog, "btnCancel").PerformClick();

            Assert.Equal(new[] { false }, completed);
            Assert.Equal(config, File.ReadAllBytes(ConfigPath));
            Assert.Equal("1", control.AboutInfo()["Scales Present"]);
            Assert.Equal(300, control.MaximumReadingsToKeep);
        }

        [Fact]
        public void AutoDetect_PutsTheScaleThatSentAReadingInTheList()
        {
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleSerialPort' Com='" + OtherPort + "' Baud='9600' /></ScaleList>");
            // The USB input exists before the wizard starts, so the wizard can include the USB
            // scale in its checks.
            AttachUsbScale();
            frmConfig dialog = OpenDialog(control, true);

            Find<Button>(dialog, "btnADNext").PerformClick();
            // After Next starts listening, the button stays disabled.
            Assert.False(Find<Button>(dialog, "btnADNext").Enabled);
            UsbSends(EscReading);
            // Reads the dialog's private list of scales under check by reflection, so the test can
            // wait until the USB scale has decoded a reading.
            List<IScale> listening = (List<IScale>)typeof(frmConfig).GetField("lstScalesToCheck", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
            WaitFor(() => listening.OfType<ScaleUSBProPlus>().Single().CurrentReading().Error == ScaleErrors.NoError);
            // Runs the 9600 step directly. Because the USB scale has a reading, detection ends:
            // the wizard closes, USB is checked and the old serial entry is gone.
            dialog.AutoDetect(frmConfig.AutoDetectSteps.CheckFor9600);

            Assert.False(Find<GroupBox>(dialog, "gbAutoDetect").Visible);
            Assert.True(Find<CheckBox>(dialog, "chkUSBProPlus").Checked);
            Assert.Empty(Find<ListView>(dialog, "lvSerialScales").Items);
        }

        [Fact]
        public void AutoDetect_WithNothingSending_Tries2400ThenCompletes()
        {
            IxvoVexScale control = CreateControl("<ScaleList><Scale Type='ScaleSerialPort' Com='" + OtherPort + "' Baud='9600' /></ScaleList>");
            frmConfig dialog = OpenDialog(control, true);
            Label message = Find<Label>(dialog, "lblADMessage");
            // The prompt text starts with a newline.
            Assert.StartsWith("\nPlease connect all your scales", message.Text);

            Find<Button>(dialog, "btnADNext").PerformClick();
            // With nothing sending, the 9600 step keeps the wizard open and says it will try
            // another type; the 2400 step then closes it.
            dialog.AutoDetect(frmConfig.AutoDetectSteps.CheckFor9600);
            Assert.Contains("trying to detect a different type", message.Text);
            Assert.True(Find<GroupBox>(dialog, "gbAutoDetect").Visible);
            dialog.AutoDetect(frmConfig.AutoDetectSteps.CheckFor2400);

            Assert.False(Find<GroupBox>(dialog, "gbAutoDetect").Visible);
            // With nothing detected, the serial list still ends with one entry.
            Assert.Single(Find<ListView>(dialog, "lvSerialScales").Items);
        }

        [Fact]
        public void DllSwitchBuild_ReportsNoUsbScales()
        {
            string testFolder = Path.GetDirectoryName(new Uri(typeof(ConfigureTests).Assembly.CodeBase).LocalPath);
            string switchFolder = Path.Combine(TempFolder, "bin") + "/";
            // Builds the library with DLL_SWITCH defined into the temporary folder. FirstOrDefault
            // returns null when no output line contains "error", and ?? turns that into "", so any
            // error line becomes the failing value.
            Assert.Equal("", Run("dotnet", String.Format("build {0} -nologo -v:q -nodeReuse:false -p:DefineConstants=DLL_SWITCH -p:IntermediateOutputPath={1}/obj/ -p:OutputPath={2}",
                Path.GetFullPath(Path.Combine(testFolder, "../../../../../src/TalveTro.csproj")), TempFolder, switchFolder)).Split('\n').FirstOrDefault(l => l.Contains("error")) ?? "");
            // Copies the host next to the DLL_SWITCH build so it runs against that TalveTro.dll.
            File.Copy(Path.Combine(testFolder, "ScaleHost.exe"), Path.Combine(switchFolder, "ScaleHost.exe"));
            WriteConfig("<ScaleList><Scale Type='ScaleUSBProPlus' /></ScaleList>");
            AttachUsbScale();
            UsbSends(EscReading);

            // With the same USB input, the DLL_SWITCH build stores one reading and the normal
            // build stores two.
            Assert.Contains("AllReadings: 1", Run("mono", Path.Combine(switchFolder, "ScaleHost.exe") + " read 2"));
            Assert.Contains("AllReadings: 2", Run("mono", Path.Combine(testFolder, "ScaleHost.exe") + " read 2"));
        }

        /// <summary>
        /// Configure opens the dialog. Single fails if no frmConfig or more than one is open. Keep
        /// disposes the dialog at the end of the test.
        /// </summary>
        frmConfig OpenDialog(IxvoVexScale control, bool autoDetect)
        {
            control.Configure(autoDetect);
            frmConfig dialog = Application.OpenForms.OfType<frmConfig>().Single();
            Keep(dialog);
            return dialog;
        }

        /// <summary>
        /// Searches all nested controls; Single throws if the name is missing or repeated, and the
        /// cast throws if the control is of another type.
        /// </summary>
        static T Find<T>(Form dialog, string name) where T : Control
        {
            return (T)dialog.Controls.Find(name, true).Single();
        }
    }
}
