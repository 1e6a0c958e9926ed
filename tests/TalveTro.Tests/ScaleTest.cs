using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;

// The tests share the machine-wide TalveTro.dll.config, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalveTro.Tests
{
    /// <summary>
    /// Base of the tests: each writes its own TalveTro.dll.config, and the one that was there
    /// before is put back afterwards, with what the test started stopped and its dump files gone.
    /// </summary>
    public abstract class ScaleTest : IDisposable
    {
        protected const string E = "\u001b";
        protected const string EscReading = E + "R" + E + "W150.5" + E + "H65" + E + "B25.1" + E + "I1234" + E + "Nc" + E + "E";
        protected static readonly string ConfigPath = new HOScaleConfig().ConfigFile;
        protected readonly string TempFolder = Path.Combine(Path.GetTempPath(), "TalveTro.Tests." + Path.GetRandomFileName());
        readonly byte[] savedConfig;
        readonly string[] dumpFiles;
        readonly List<IDisposable> disposables = new List<IDisposable>();

        protected ScaleTest()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            Directory.CreateDirectory(TempFolder);
            dumpFiles = DumpFiles();
            if (File.Exists(ConfigPath)) savedConfig = File.ReadAllBytes(ConfigPath);
            File.Delete(ConfigPath);
        }

        public void Dispose()
        {
            disposables.Reverse();
            disposables.ForEach(d => d.Dispose());
            Environment.SetEnvironmentVariable("SIUSBXP_INPUT", null);
            foreach (string dump in DumpFiles().Except(dumpFiles)) File.Delete(dump);
            if (savedConfig != null) File.WriteAllBytes(ConfigPath, savedConfig);
            else File.Delete(ConfigPath);
            Directory.Delete(TempFolder, true);
        }

        /// <summary>The protocol switch dumps that are in the configuration folder now.</summary>
        protected static string[] DumpFiles()
        {
            return Directory.GetFiles(Path.GetDirectoryName(ConfigPath), "TalveTro.Dump.*.log");
        }

        protected T Keep<T>(T disposable) where T : IDisposable
        {
            disposables.Add(disposable);
            return disposable;
        }

        /// <summary>Writes the embedded default configuration with this ScaleList and settings (name, value pairs).</summary>
        protected static void WriteConfig(string scaleList, params string[] settings)
        {
            File.Delete(ConfigPath);
            HOScaleConfig config = new HOScaleConfig();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(scaleList);
            config.ScaleList = doc;
            for (int i = 0; i < settings.Length; i += 2) config.AppSettingSet(settings[i], settings[i + 1]);
            config.Save();
        }

        protected IxvoVexScale CreateControl(string scaleList, params string[] settings)
        {
            WriteConfig(scaleList, settings);
            return Keep(new IxvoVexScale());
        }

        /// <summary>A ScaleList with one recorded-input serial scale reading the file at path.</summary>
        protected static string FileScale(string path, int baud = 9600)
        {
            return String.Format("<ScaleList><Scale Type='ScaleSerialPort' File='{0}' Baud='{1}' /></ScaleList>", path, baud);
        }

        /// <summary>Drops a whole file at path once the one before it has been consumed.</summary>
        protected static void DropFile(string path, string content)
        {
            WaitFor(() => !File.Exists(path));
            File.WriteAllBytes(path + ".tmp", Bytes(content));
            File.Move(path + ".tmp", path);
        }

        /// <summary>Appends what the stand-in USB scale sends.</summary>
        protected static void UsbSends(string content)
        {
            using (FileStream fs = new FileStream(Environment.GetEnvironmentVariable("SIUSBXP_INPUT"), FileMode.Append))
                fs.Write(Bytes(content), 0, content.Length);
        }

        /// <summary>Attaches the stand-in USB scale, fed from an empty file.</summary>
        protected void AttachUsbScale()
        {
            string input = Path.Combine(TempFolder, "usb.in");
            File.WriteAllBytes(input, new byte[0]);
            Environment.SetEnvironmentVariable("SIUSBXP_INPUT", input);
        }

        /// <summary>Starts a socat serial line; returns the port, and the scale's end to write to.</summary>
        protected string StartSerialLine(out Stream scaleEnd)
        {
            return StartSerialLine(Path.Combine(TempFolder, "ttyScale"), out scaleEnd);
        }

        protected string StartSerialLine(string port, out Stream scaleEnd)
        {
            string end = Path.Combine(TempFolder, "scaleEnd");
            Process socat = Process.Start(new ProcessStartInfo("socat", String.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", port, end)) { UseShellExecute = false });
            Keep(new Disposer(() => { socat.Kill(); socat.WaitForExit(); File.Delete(port); }));
            WaitFor(() => File.Exists(port) && File.Exists(end));
            scaleEnd = Keep(new FileStream(end, FileMode.Open, FileAccess.Write));
            return port;
        }

        protected static void Send(Stream scaleEnd, string content)
        {
            scaleEnd.Write(Bytes(content), 0, content.Length);
            scaleEnd.Flush();
        }

        protected static byte[] Bytes(string content)
        {
            return content.Select(c => (byte)c).ToArray();
        }

        /// <summary>Collects every reading the control reports through its COM events.</summary>
        protected static ConcurrentQueue<ScaleReading> Readings(IxvoVexScale control)
        {
            ConcurrentQueue<ScaleReading> readings = new ConcurrentQueue<ScaleReading>();
            control.ScaleChanged += readings.Enqueue;
            return readings;
        }

        protected static void WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out waiting");
                Thread.Sleep(20);
            }
        }

        protected static string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        protected class Disposer : IDisposable
        {
            readonly Action action;
            public Disposer(Action action) { this.action = action; }
            public void Dispose() { action(); }
        }
    }
}
