/*
 * Drives the scale control from the command line the way a COM script host would. It validates the
 * command, creates an IxvoVexScale, attaches console printers to four of its events, runs one
 * command and disposes the control. "read" sleeps for the given seconds and then prints how many
 * readings the control stored. "configure" and "autodetect" open the configuration dialog and pump
 * a message loop until ConfigurationComplete ends it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using TalveTro;

namespace ScaleHost
{
    /// <summary>
    /// Plays the COM script host's part: creates the control as CreateObject would, sinks the
    /// events a COM client gets and prints what they carry.
    /// Usage: ScaleHost.exe about | read SECONDS | configure | autodetect
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Static so the NewReading handler, which receives no arguments, can ask the control for
        /// its current reading.
        /// </summary>
        static IxvoVexScale scale;

        [STAThread]
        static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            int seconds = 0;
            // A "read" with a missing or non-numeric seconds argument, such as "read ten", becomes
            // an empty command and ends with the usage message.
            if (command == "read" && (args.Length < 2 || !int.TryParse(args[1], out seconds)))
                command = "";
            if (command != "about" && command != "read" && command != "configure" && command != "autodetect")
            {
                Console.WriteLine("usage: ScaleHost.exe about | read SECONDS | configure | autodetect");
                // Exit code 2 means a usage error; the normal end returns 0.
                return 2;
            }

            scale = new IxvoVexScale();
            scale.NewReading += () => Console.WriteLine("NewReading: {0}", Describe(scale.CurrentReading()));
            scale.ScaleChanged += sr => Console.WriteLine("ScaleChanged: {0}", sr.Error);
            scale.StatusUpdate += (message, exception) => Console.WriteLine("StatusUpdate: {0} {1}", message, exception);
            scale.ConfigurationComplete += configUpdated =>
            {
                Console.WriteLine("ConfigurationComplete: configuration {0}", configUpdated ? "saved" : "not saved");
                // Ends the Application.Run loop below; without this call Run would not return and
                // About would never print.
                Application.ExitThread();
            };

            switch (command)
            {
                case "about":
                    Console.Write(scale.About());
                    break;
                case "read":
                    // Readings that arrive while this thread sleeps are kept by the control, so
                    // AllReadings counts them afterwards.
                    Thread.Sleep(seconds * 1000);
                    Console.WriteLine("AllReadings: {0}", scale.AllReadings().Length);
                    break;
                default:
                    // Passes true only for "autodetect".
                    scale.Configure(command == "autodetect");
                    Application.Run();
                    Console.Write(scale.About());
                    break;
            }
            scale.Dispose();
            return 0;
        }

        static string Describe(ScaleReading sr)
        {
            return String.Format("patient {0} weight {1} {2} height {3} {4} BMI {5} error {6}",
                sr.PatientID, sr.Weight, sr.WeightUnit, sr.Height, sr.HeightUnit, sr.BMI, sr.Error);
        }
    }
}
