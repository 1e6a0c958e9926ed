/*
 * Produces fake scale readings on its own thread so the program can run without hardware.
 * SetDateTime, or switching ReadyToGenerate off and back on, starts a generator thread. That
 * thread builds a random reading at each interval, stores it as the current reading and raises
 * ReadingChanged from the thread itself. The interval and reading limit come from the properties
 * or from XML attributes, and Serialized writes those same attributes back. Dispose stops the loop
 * through the shared volatile stop flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace TalveTro
{
    /// <summary>
    /// Simulated Scale sends readings to the program
    /// </summary>
    class ScaleSimulated :IScale
    {
        public const string SCALE_SERIALIZATION_CLASS = "ScaleSimulated";
        /// <summary>
        /// Holds a no-scale error reading until the first generated reading replaces it.
        /// </summary>
        ScaleReading _sr = new ScaleReading(ScaleErrors.NoScaleInstalled);
        ScaleProtocolType _ProtocolType = ScaleProtocolType.EscProtocol;
        double _SecondsBetweenReadings = 4.0;  
        /// <summary>
        /// Its setter keeps this in step with _SecondsBetweenReadings. It is volatile because the
        /// generator thread reads it after every reading.
        /// </summary>
        volatile int _MilliSecondsBetweenReadings = 4000;
        volatile int _MaximumReadingsToSend = int.MaxValue;
        internal const string SIMULATED_ATTRIB_BAUDRATE = "Baud";
        internal const string SIMULATED_ATTRIB_MAXIMUMREADINGSTOSEND = "MaximumReadingsToSend";
        internal const string SIMULATED_ATTRIB_SECONDSBETWEENREADINGS = "SecondsBetweenReadings";
        internal const string FORMAT_SECONDSBETWEENREADINGS = "0.0000";
        /// <summary>
        /// Starts false, so ReadyToGenerate reads true even before any thread has been started.
        /// </summary>
        volatile bool stopGenerating;
        public bool ReadyToGenerate 
        {
            get { return !stopGenerating; }
            set { 
                // Acts only when the state changes: true while stopped, or false while running.
                // Switching off and then on starts a fresh thread, while setting true when already
                // on does nothing.
                if (value == stopGenerating) {
                    stopGenerating = ! value;
                    if (!stopGenerating) {
                        StartGenerating();
                    }
                }
            }
        }

        public double SecondsBetweenReadings
        {
            get { return _SecondsBetweenReadings; }
            set { 
                // Zero, negative and NaN values are ignored. For example, 2.5 gives 2500 ms, and
                // 0.0004 truncates to 0 ms, so readings go out on every 10 ms poll.
                if (value > 0) {
                    _SecondsBetweenReadings = value;
                    _MilliSecondsBetweenReadings = (int)(_SecondsBetweenReadings * 1000);
                 }
            }
        }
        public int MaximumReadingsToSend
        {
            get { return _MaximumReadingsToSend; }
            set {
                if (value >= 0)
                {
                    _MaximumReadingsToSend = value;
                }
                else
                {
                    // Any negative value means no practical limit. Zero means a started thread
                    // sends nothing.
                    _MaximumReadingsToSend = int.MaxValue;
                }
             }
        } 
 
        public ScaleSimulated() { }
 
        public ScaleSimulated(XmlNode eleScale)
        {
            int maximumReadingsToSend = 0;
            double secondsBetweenReadings = 1.0;

            // Missing or unparsable attributes are skipped, leaving the 4-second interval and the
            // unlimited count. Parsed values still pass through the property setters, so
            // out-of-range numbers are handled there.
            XmlAttribute attrib = eleScale.Attributes[SIMULATED_ATTRIB_MAXIMUMREADINGSTOSEND];
            if ((attrib != null)
                && int.TryParse(attrib.Value, out maximumReadingsToSend))
            {
                MaximumReadingsToSend =maximumReadingsToSend;
            }

            attrib = eleScale.Attributes[SIMULATED_ATTRIB_SECONDSBETWEENREADINGS];
            if ((attrib != null)
                && double.TryParse(attrib.Value, out secondsBetweenReadings))
            {
                SecondsBetweenReadings =  secondsBetweenReadings;
            }
        }        

        ~ScaleSimulated()
        { 
            Dispose(false); 
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // The generator loop checks this flag at least every 10 ms sleep and then ends.
            stopGenerating = true;
        }

        public event ReadingChangedHandler ReadingChanged;
        public event StatusChangedHandler StatusChanged;

        #region IScale Members

        public ScaleReading CurrentReading()
        {
            return _sr;
        }

        public Dictionary<string, string> AboutInfo()
        {
            Dictionary<string, string> odict = new Dictionary<string, string>();
            odict.Add("Scale", ScaleSimulated.SCALE_SERIALIZATION_CLASS);
            odict.Add(SIMULATED_ATTRIB_MAXIMUMREADINGSTOSEND, MaximumReadingsToSend.ToString());
            odict.Add(SIMULATED_ATTRIB_SECONDSBETWEENREADINGS, SecondsBetweenReadings.ToString(FORMAT_SECONDSBETWEENREADINGS));
            return odict; 
        }

        public void ClearReadings()
        {
        }

        public void SetDateTime(DateTime value)
        {
            // The time value is not used. Each call starts another generator thread, even if one
            // is already running.
            StartGenerating();
        }

        public XmlNode Serialized()
        {
            XmlDocument odoc = new XmlDocument();
            // Produces, for example, <Scale Type='ScaleSimulated' MaximumReadingsToSend='5'
            // SecondsBetweenReadings='2.5'/>, which carries the attributes the XML constructor
            // reads back.
            odoc.LoadXml(String.Format(@"<{0} {1}='{2}' {3}='{4}' {5}='{6}'/>",
                "Scale", "Type", SCALE_SERIALIZATION_CLASS, 
                SIMULATED_ATTRIB_MAXIMUMREADINGSTOSEND, _MaximumReadingsToSend,
                SIMULATED_ATTRIB_SECONDSBETWEENREADINGS, _SecondsBetweenReadings ));
            return odoc.DocumentElement;
        }

        public ScaleProtocolType ProtocolType()
        {
            return _ProtocolType;
        }

        public void SetPatientData(ScaleReading sr) { }

        #endregion

        private void StartGenerating()
        {
            // Threads are foreground by default, so this one keeps the process alive until its
            // loop ends.
            Thread thr = new Thread(GenerateInput);
            thr.Name = String.Format("ScaleSimulated.GenerateInput readings={0} millisSeconds({1}) ", _MaximumReadingsToSend, _SecondsBetweenReadings * 1000);
            thr.Start();
        }

        private void GenerateInput()
        {
            int ireadings =0;
            DateTime dtNextReading = DateTime.Now;
            // The first reading goes out at once, and each later one is scheduled from the moment
            // the previous one was sent. A changed interval applies from the next scheduling, not
            // to a wait already under way.
            while (!stopGenerating && (ireadings < _MaximumReadingsToSend))
            {
                if (dtNextReading <= DateTime.Now)
                {
                    ScaleReading sr = RandomReading();
                    SendReading(sr);
                    ireadings++;                   
                    dtNextReading = DateTime.Now.AddMilliseconds(_MilliSecondsBetweenReadings);
                }
                Thread.Sleep(10);
            }
        }

        private ScaleReading RandomReading()
        {
            Random r = new Random();
            // The upper bounds are exclusive: weight runs 36–399 lb and height 36–87 in. BMI uses
            // the imperial factor 703; for example, 150 lb at 65 in gives 105450/4225, which
            // rounds to 24.959.
            float weight = r.Next(36, 400);
            float height = r.Next(36, 88);
            float bmi = (float)Math.Round(weight * 703f / (height * height), 3);
            float oweight = 0;
            float oheight = 0;
            float obmi = 0;
            // The ten-zero custom format pads to ten digits, which is enough for any int.
            string pid = r.Next(1, int.MaxValue).ToString(new string('0', 10));
            string spid = null;
            // Out of 1000 draws, below 50 sends height only, 50–499 sends weight only, and the
            // rest send all three. Any value not chosen stays 0.
            int ichoice = r.Next(0, 1000);
            if (ichoice < 50)
            {
                oheight = height;
            }
            else if (ichoice < 500)
            {
                oweight = weight;
            }
            else
            {
                oheight = height;
                oweight = weight;
                obmi = bmi;
            }

            // About one reading in ten carries the patient ID; the others pass null.
            if (r.Next(0, 1000) < 100)
            {
                spid = pid;
            }

            return new ScaleReading(spid, oweight, oheight, obmi, ScaleUnits.Imperial);
        }

        public void SendReading(ScaleReading sr)
        {
            // The reading is stored before the event so handlers that call CurrentReading see it.
            // Handlers run on the calling thread, which for generated readings is the generator
            // thread.
            _sr = sr;
            //if evaluates true if there is anything in the invocation list
            if (this.ReadingChanged != null)
            {
                ReadingChangedArgs args = new ReadingChangedArgs(sr);
                ReadingChanged(this, args);
            }
        }
    
    }
}
