using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

namespace TalveTro
{
    /// <summary>
    /// Class for interfacing into the body weight scales.
    /// 
    /// This class is available to com objects  (e.g. VBscript, Visual Basic, Delphi) by using RegASM.exe.
    /// RegAsm.exe TalveTro.dll  /codebase /nologo /regfile:IxvoVexScale3.reg
    /// 
    /// </summary>
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(ICOMIxvoVexScaleEvt))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ProgId("IxvoVexScale")]
    [Guid("86683E6D-CA06-4E50-B465-5E11D6BE8AA9")]
    public class IxvoVexScale : ICOMIxvoVexScale, IObjectSafety, IDisposable    
    {
        #region fields

        private List<IScale> _scales = new List<IScale>();

        private List<ScaleReading> _Readings = new List<ScaleReading>();
        /// <summary>
        /// Starts as NoScaleInstalled, so CurrentReading has a value before any scale reports.
        /// </summary>
        private ScaleReading _sr = new ScaleReading(ScaleErrors.NoScaleInstalled);
        private int _maximumReadingsToKeep = HOScaleConfig.SETTING_DEFAULT_MAXIMUMREADINGSTOKEEP;
        private int _maximumSecondsToKeepReadings = HOScaleConfig.SETTING_DEFAULT_MAXIMUMSECONDSTOKEEPREADINGS;            // one day of readings
        private int _keepLatestReadingForSeconds = HOScaleConfig.SETTING_DEFAULT_KEEPLATESTREADINGFORSECONDS;
        private ScaleUnits _unitsRequired = ScaleUnits.ScaleSupplied;
        private string _eventLogSource = HOScaleConfig.SETTING_DEFAULT_EVENTLOGSOURCE;
        /// <summary>
        /// DateTime.MaxValue means no blanking is pending.
        /// </summary>
        private DateTime timeClearBlank = DateTime.MaxValue;

        private bool _DumpProtocolSwitching = false;
        private String _configFileName;
        private bool _AllowSimulatedScale;
        internal const string SCALELIST_ELEMENT = "ScaleList";
        internal const string SCALE_ELEMENT = "Scale";
        internal const string SCALE_TYPE_ATTRIBUTE = "Type";

        internal const string HOSCALE_ABOUT_EXE_PATH = "EXE Path";
        internal const string HOSCALE_ABOUT_VERSION = "Version";
        internal const string HOSCALE_CONFIG_PATH = "Config";
        internal const string HOSCALE_SCALES_PRESENT = "Scales Present";

        // Used for IxvoVex trademark display, if String information can be retrieved
        // after COM method calls. If legal statement provided.
        public const string HO_TRADEMARK_LEGALEZE = "Health o meter® is a registered trademark of Example Brands, Inc. used under license.";

        private const string EVENT_LOG_WINDOWS_APPLICATION = "Application";

        // Added to accomodate the ObjectSafety interface 
        // Interfaces available for calls from scripting (you aren't calling .Net)
        private const Int32 INTERFACESAFE_FOR_UNTRUSTED_CALLER = 1;
        private const Int32 INTERFACESAFE_FOR_UNTRUSTED_DATA = 2;
        private const Int32 S_OK = 0;

        #endregion

        #region events
        /// <summary>
        /// Initialising with empty delegates lets the events be raised without null checks.
        /// </summary>
        public event ReadingChangedHandler ReadingChanged = delegate { };
        public event StatusChangedHandler StatusChanged = delegate { };
        public event ConfigurationChangedHandler ConfigurationComplete = delegate { };
        public event ScaleChangedHandler ScaleChanged = delegate { };

        // Added for COM interop

        // Receives status messages        
        public event StatusUpdateHandler StatusUpdate = delegate { };

        // Event which contains the latest reading
        public event NewReadingHandler NewReading = delegate { };

        #endregion

        Thread threadCheckBlank;
        volatile bool stopCheckBlank;

        #region constructor

        /// <summary>
        /// LoadConfiguration runs first because ScaleFromXML reads _AllowSimulatedScale. Exceptions
        /// are swallowed here, which can leave the defaults and an empty scale list.
        /// </summary>
        public IxvoVexScale()
        {
            try
            {
                LoadConfiguration();                        // always load configuration
                LoadScales(LoadScalesFromConfig());         // also load all scales
            }
            catch (Exception)
            {
                // don't throw from constructor, it would be strange
            }
        }

        /// <summary>
        /// Constructor which uses the given scales instead of the configured ones
        /// </summary>
        /// <param name="scales"></param>
        public IxvoVexScale(List<IScale> scales)
        {
            // Unlike the default constructor, this one lets configuration errors propagate.
            LoadConfiguration();
            LoadScales(scales);
        }

        /// <summary>
        /// When Garbage Collector is going to release this
        /// Make sure there are no other threads still running.
        /// </summary>
        ~IxvoVexScale()
        {
            Dispose(false);
        }

        private void LoadScales(List<IScale> scales)
        {
            // Assigned before ClearReadings so that only the new scales are cleared, and blanking
            // sees the new scale count.
            _scales = scales;
            ClearReadings();

            foreach (IScale scale in _scales)
            {
                scale.ReadingChanged += new ReadingChangedHandler(iScale_ReadingChanged);
                scale.StatusChanged += new StatusChangedHandler(iScale_StatusChanged);
                scale.SetDateTime(DateTime.Now);
            }
            // Stopping before starting keeps a single check-blank thread across repeated reloads.
            StopThreadCheckBlank();
            StartThreadCheckBlank();
        }

        private List<IScale> LoadScalesFromConfig()
        {
            HOScaleConfig HOConfig = new HOScaleConfig();
            XmlDocument eleScaleList = HOConfig.ScaleList;
            List<IScale> scales = new List<IScale>();
            if (eleScaleList != null)
            {
                XmlNodeList nodeScales = eleScaleList.GetElementsByTagName(SCALE_ELEMENT);
                foreach (XmlElement eleScale in nodeScales)
                {
                    IScale scale = ScaleFromXML(eleScale);
                    if (scale != null) scales.Add(scale);
                }
            }
            return scales;
        }

        /// <summary>
        /// Returns a Scale of a type as determined by the scale element passed in
        /// </summary>
        /// <param name="eleScale"></param>
        /// <returns></returns>
        internal IScale ScaleFromXML(XmlNode eleScale)
        {
            String scaleType = null;
            XmlAttribute aScaleType = eleScale.Attributes[SCALE_TYPE_ATTRIBUTE];
            if (aScaleType != null)
            {
                scaleType = aScaleType.Value;
            }
            switch (scaleType)
            {
                case "ScaleUSBProPlus":
                    return new ScaleUSBProPlus();
                case "ScaleSerialPort":
                    return new ScaleSerialPort(eleScale);
                case "ScaleSimulated":
                    // Simulated scales are dropped unless configuration allows them.
                    if (_AllowSimulatedScale) return new ScaleSimulated(eleScale);
                    break;

                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Load configuration parameters
        /// </summary>
        private void LoadConfiguration()
        {
            HOScaleConfig HOConfig = new HOScaleConfig();
            _configFileName = HOConfig.ConfigFile;
            _maximumSecondsToKeepReadings = HOConfig.maximumSecondsToKeepReadings;
            _keepLatestReadingForSeconds = HOConfig.keepLatestReadingForSeconds;
            _maximumReadingsToKeep = HOConfig.maximumReadingsToKeep;
            _DumpProtocolSwitching = HOConfig.DumpProtocolSwitching;
            _AllowSimulatedScale = HOConfig.AllowSimulatedScale;

            ScaleUnits su = ScaleUnits.ScaleSupplied;
            // Parsing ignores case. An unparsable value keeps the previous units instead of taking
            // TryParse's default.
            if (Enum.TryParse<ScaleUnits>(HOConfig.unitsRequired, true, out su)) _unitsRequired = su;

            _eventLogSource = HOConfig.eventLogSource;
        }

        #endregion

        #region configuration

        /// <summary>
        /// Whether saved or cancelled, configuration and scales are reloaded. This restarts scales
        /// that Configure stopped before showing the dialog. The event carries false on cancel or
        /// when saving throws.
        /// </summary>
        internal void SaveConfiguration(SaveConfigHandlerArgs sa)
        {
            Boolean saved = sa.SaveConfig;
            if (sa.SaveConfig) 
            {
                try
                {
                    HOScaleConfig HOConfig = new HOScaleConfig();

                    HOConfig.maximumSecondsToKeepReadings = sa.maximumSecondsToKeepReadings;
                    HOConfig.keepLatestReadingForSeconds = sa.keepLatestReadingForSeconds;
                    HOConfig.maximumReadingsToKeep = sa.maximumReadingsToKeep;
                    HOConfig.unitsRequired = sa.unitsRequired.ToString();
                    HOConfig.ScaleList = sa.ScaleList; // Updates Document and stores it on HOConfig as well.
                    HOConfig.Save(); // Saves all the changes that were made.
                    WriteEventLog("Configuration Saved", EventLogEntryType.Information);
                }
                catch (Exception ex)
                {
                    StatusChange(ex);               // pass bad news forward
                    saved = false;
                }
            }
            else 
            {
                WriteEventLog("Configuration Canceled",EventLogEntryType.Information);
            }
            LoadConfiguration();                        // always load configuration
            LoadScales(LoadScalesFromConfig());         // also load all scales
            ConfigurationComplete(saved);                // subscribers can get status from either event
        }

        internal Boolean DumpProtocolSwitching
        {
            get
            {
                return _DumpProtocolSwitching;
            }

            // The value is saved first. If Save throws, the field keeps its old value.
            set
            {
                HOScaleConfig HOConfig = new HOScaleConfig();
                HOConfig.DumpProtocolSwitching = value;
                HOConfig.Save();
                _DumpProtocolSwitching = value;
            }
        }

        /// <summary>
        /// The loop sees the flag within about one 100 ms sleep, so the 300 ms join normally
        /// outlasts the thread before Abort is reached.
        /// </summary>
        private void StopThreadCheckBlank()
        {
            if (threadCheckBlank != null)
            {
                stopCheckBlank = true;
                threadCheckBlank.Join(300);
                threadCheckBlank.Abort();
                threadCheckBlank = null;
            }
        }

        private void StartThreadCheckBlank()
        {
            stopCheckBlank = false;
            threadCheckBlank = new Thread(CheckBlankReading);
            threadCheckBlank.Name = "IxvoVexScale.CheckBlankThread";
            StatusChange(String.Format("Starting CheckBlankReading on Thread {0}", threadCheckBlank.ManagedThreadId));
            
            threadCheckBlank.Start();
        }

        /// <summary>
        /// Polls every 100 ms, so blanking can lag the deadline by up to about that long. A
        /// deadline of DateTime.MaxValue is never passed.
        /// </summary>
        private void CheckBlankReading()
        {
            while (!stopCheckBlank)
            {
                if (DateTime.Now > timeClearBlank) BlankCurrentReading();
                Thread.Sleep(100);
            }
        }

        #endregion

        #region Events thrown by scales

        /// <summary>
        /// Exceptions of type ScaleException are logged as warnings and other exceptions as errors.
        /// A message alone is logged as information. Every call is forwarded to StatusChange,
        /// including ones with a null argument or an empty message.
        /// </summary>
        private void iScale_StatusChanged(object sender, ScaleStatusArgs e)
        {
            // internal logging
            if (e != null)
            {
                if (e.ExceptionThrown != null)
                {
                    EventLogEntryType ty = EventLogEntryType.Error;
                    if (e.ExceptionThrown is ScaleException)
                    {
                        ty = EventLogEntryType.Warning;
                    }
                    WriteEventLog(String.Format("{0}\n{1}", e.Message, e.ExceptionThrown.ToString()), ty);
                }
                else if (!String.IsNullOrEmpty(e.Message))
                {
                    WriteEventLog(e.Message, EventLogEntryType.Information);
                }
            }
            StatusChange(e);
        }

        private void iScale_ReadingChanged(object sender, ReadingChangedArgs e)
        {
            OnReadingChanged(e.Reading);
        }

        #endregion

        #region events triggered upward

        /// <summary>
        /// Converts the incoming reading in place and makes it the current one. It is always
        /// appended to the history, including blank readings made by BlankCurrentReading. Events
        /// fire on the calling thread, which is a scale's thread or the check-blank thread.
        /// </summary>
        protected virtual void OnReadingChanged(ScaleReading sr)
        {
            sr.convertToUnits(_unitsRequired);
            _sr = sr;

            // Blank readings set no deadline, so the check-blank thread stays idle until a real
            // reading arrives.
            if (_sr.Error == ScaleErrors.NoScaleInstalled || _sr.Error == ScaleErrors.ScaleOffNoReading)  // these are all "blank"
            {
                timeClearBlank = DateTime.MaxValue; // no need to keep re-displaying this
            }
            else
            {
                // Every real reading restarts the deadline. With 10 seconds configured, a reading
                // at t replaces itself with ScaleOffNoReading shortly after t + 10.
                timeClearBlank = DateTime.Now.AddSeconds(_keepLatestReadingForSeconds); // reset the blanking counter
            }
            // The reading is stored and the list trimmed before subscribers are told, so
            // AllReadings called from a handler already includes it.
            _Readings.Add(sr);
            CleanReadingList();
            ReadingChanged(this, new ReadingChangedArgs(sr));
            ScaleChanged(sr);
            NewReading();
        }

        #endregion

        #region IScale

        /// <summary>
        /// Get current reading
        /// </summary>
        /// <returns></returns>
        public ScaleReading CurrentReading()
        {
            return _sr;
        }

        /// <summary>
        /// Get all stored readings, this is Array copy of the internal list
        /// It is much easier to access from COM interfaces    
        /// </summary>
        public ScaleReading[] AllReadings()
        {
            // Cleaning first keeps aged-out readings out of the array. The array is new, but it
            // holds the same ScaleReading objects.
            CleanReadingList();
            return _Readings.ToArray();
        }

        /// <summary>
        /// Set the patient and setting for future readings
        /// Also clears readings from scale memory
        /// </summary>
        /// <param name="sr"></param>
        public void SetPatientData(ScaleReading sr)
        {
            // Both checks run before any scale is touched, so a rejected call changes nothing.
            if (sr == null) throw new ArgumentNullException("ScaleReading is null");
            if (sr.PatientID == null) throw new ArgumentNullException("patient is null");

            foreach (IScale scale in _scales)
            {
                scale.SetPatientData(sr);
            }
        }
        /// <summary>
        /// Clear all stored readings
        /// </summary>

        public void ClearReadings()
        {
            // A fresh list is used, and the scales' own memory is cleared too. The reading is then
            // blanked, which with scales present raises ReadingChanged.
            _Readings = new List<ScaleReading>();

            foreach (IScale scale in _scales)
            {
                scale.ClearReadings();
            }
            BlankCurrentReading();
        }

        #endregion

        /// <summary>
        /// With scales present, a blank reading goes through OnReadingChanged and raises events,
        /// but only when the current reading is not already blank. With no scales, _sr is replaced
        /// silently and no event fires.
        /// </summary>
        private void BlankCurrentReading()
        {
            if (_scales.Count > 0)
            {
                if (_sr.Error != ScaleErrors.ScaleOffNoReading)
                {
                    OnReadingChanged(new ScaleReading(ScaleErrors.ScaleOffNoReading));
                }
            }
            else
            {
                // The guard avoids replacing an existing NoScaleInstalled reading.
                if (_sr.Error != ScaleErrors.NoScaleInstalled) _sr = new ScaleReading(ScaleErrors.NoScaleInstalled);
            }
        }

        #region application

        /// <summary>
        /// Seconds that the latest reading is kept before it is blanked - this allows for some longer latency scales or network drops
        /// </summary>
        public int KeepLatestReadingForSeconds
        {
            get { return _keepLatestReadingForSeconds; }
            // Affects the deadline set by the next reading, not the one already pending.
            set
            {
                if (value > 0)
                {
                    _keepLatestReadingForSeconds = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Keep current reading can not be zero or negative");
                }

            }
        }

        /// <summary>
        /// Maximum number of readings kept in memory
        /// </summary>
        public int MaximumReadingsToKeep
        {
            get { return _maximumReadingsToKeep; }
            set
            {
                // Lowering the limit trims the stored readings immediately.
                if (value > 0)
                {
                    _maximumReadingsToKeep = value;
                    CleanReadingList();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("maximum readings can not be zero or negative");
                }

            }
        }

        /// <summary>
        /// Maximum number of seconds readings will be kept, (wall time)
        /// </summary>
        public int MaximumSecondsToKeepReadings
        {
            get { return this._maximumSecondsToKeepReadings; }
            set
            {
                if (value > 0)
                {
                    this._maximumSecondsToKeepReadings = value;
                    CleanReadingList();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("maximum seconds to keep readings can not be zero or negative");
                }
            }
        }

        /// <summary>
        /// Returns Dictionary list of about information
        /// </summary>
        /// <returns></returns>        
        public Dictionary<String, String> AboutInfo()
        {
            Dictionary<String, String> details = new Dictionary<string, string>();

            Assembly assembly = Assembly.GetAssembly(typeof(IxvoVexScale));
            details.Add(HOSCALE_ABOUT_EXE_PATH, assembly.CodeBase);
            details.Add(HOSCALE_ABOUT_VERSION, assembly.GetName().Version.ToString());
            details.Add(HOSCALE_CONFIG_PATH, _configFileName);
            details.Add(HOSCALE_SCALES_PRESENT, _scales.Count.ToString());
            // Scale keys are prefixed with the index, as in "Scale 0:Port", so equal keys from
            // different scales do not collide in Add.
            for (int i = 0; i < _scales.Count; i++)
            {
                Dictionary<String, String> scaleAbout = _scales[i].AboutInfo();
                foreach (String scaleAboutKey in scaleAbout.Keys)
                {
                    details.Add(String.Format("Scale {0}:{1}", i, scaleAboutKey), scaleAbout[scaleAboutKey]);
                }
            }
            return details;
        }

        /// <summary>
        /// Returns multi-line string of about information for COM caller
        /// </summary>
        /// <returns></returns>
        public String About()
        {
            StringBuilder sb = new StringBuilder();
            Dictionary<String, String> details = AboutInfo();

            foreach (String key in details.Keys)
            {
                sb.AppendLine(key + ":" + details[key]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// When units are set, the current reading is converted to them
        /// </summary>
        public ScaleUnits UnitsRequired
        {
            get { return _unitsRequired; }
            set
            {
                _unitsRequired = value;

                if (_sr != null) // convert the current one, check for null when scale is first constructed and need to access Units
                {
                    _sr.convertToUnits(_unitsRequired);
                }
            }
        }

        /// <summary>
        /// Source name under which log messages are written to the Application event log
        /// </summary>
        public String EventLogSource
        {
            get { return _eventLogSource; }
        }

        /// <summary>
        /// Trims by count first, then by age. Example: with a maximum of 5 and 8 stored readings,
        /// RemoveRange(0, 3) drops the three oldest.
        /// </summary>
        private void CleanReadingList()
        {
            if (_Readings.Count > _maximumReadingsToKeep)
            {
                _Readings.RemoveRange(0, _Readings.Count - _maximumReadingsToKeep);
            }
            // remove old readings
            if (_Readings.Count > 0)
            {
                DateTime dt = DateTime.Now.AddSeconds(_maximumSecondsToKeepReadings * -1);
                // The age pass assumes readings are in arrival order. It scans back from the
                // newest, finds the first reading received before the cutoff, and removes it along
                // with everything before it. Example: with a 60 second limit and readings 90, 70,
                // 30 and 5 seconds old, index 1 is the first match from the end, so indexes 0 and
                // 1 go.
                for (int i = _Readings.Count - 1; i >= 0; i--)
                {
                    // list is ordered by date, scan from end, when match found, clean up everything before
                    if (_Readings[i].Recieved < dt)
                    {
                        _Readings.RemoveRange(0, i + 1);
                        break;
                    }
                }
            }
        }

        private void StopScales()
        {
            foreach (IScale scale in _scales)
            {
                // Removal with a new delegate works because delegates with the same target and
                // method compare equal.
                scale.ReadingChanged -= new ReadingChangedHandler(iScale_ReadingChanged);
                scale.StatusChanged -= new StatusChangedHandler(iScale_StatusChanged);
                scale.Dispose();
            }
        }

        public void Configure()
        {
            Configure(false);
        }

        /// <summary>
        /// The current scales are disposed and unsubscribed before the dialog opens. The dialog is
        /// modeless, so this returns at once and scales come back only when SaveConfig is raised.
        /// </summary>
        public void Configure(Boolean AutoDetect)
        {
            StopScales();
            ConfigureDialogDisplay(AutoDetect);
        }

        internal frmConfig ConfigureDialogDisplay(Boolean AutoDetect)
        {
            frmConfig configDialog = new frmConfig();
            configDialog.SaveConfig += new SaveConfigHandler(doConfig_SaveConfig);
            configDialog.maximumSecondsToKeepReadings = this._maximumSecondsToKeepReadings;
            configDialog.keepLatestReadingForSeconds = this._keepLatestReadingForSeconds;
            configDialog.maximumReadingsToKeep = this._maximumReadingsToKeep;
            configDialog.unitsRequired = _unitsRequired;
            configDialog.eventLogSource = this._eventLogSource;
            configDialog.allowSimulatedScale = this._AllowSimulatedScale;
            configDialog.ScaleList = this._scales;
            try
            {
                CreateEventSource();
            }
            catch (Exception ex)
            {
                StatusChange(ex);               // without rights to create the source the dialog is still shown
            }
            WriteEventLog("Configuration Started", EventLogEntryType.Information);
            configDialog.Show();
            configDialog.BringToFront();
            if (AutoDetect) configDialog.AutoDetect();
            return configDialog;
        }

        private void doConfig_SaveConfig(Object sender, SaveConfigHandlerArgs e)
        {
            SaveConfiguration(e);
        }

        #endregion

        #region helper
        /// <summary>
        /// Logging failures are reported as status events and never thrown. StatusChange does not
        /// log, so this cannot recurse.
        /// </summary>
        private void WriteEventLog(String message, EventLogEntryType type)
        {
            try
            {
                using (EventLog appLog = new EventLog(EVENT_LOG_WINDOWS_APPLICATION))
                {
                    appLog.Source = EventLogSource;
                    appLog.WriteEntry(message, type);
                }
            }
            catch (Exception ex)
            {
                StatusChange(ex);
            }
        }
        private void StatusChange(String message)
        {
            StatusChange(new ScaleStatusArgs(message));
        }
        private void StatusChange(Exception ex)
        {
            StatusChange(new ScaleStatusArgs(ex));
        }

        /// <summary>
        /// COM listeners get the exception as text, or null when there is none.
        /// </summary>
        private void StatusChange(ScaleStatusArgs sa)
        {

            // Notify C# event listeners
            StatusChanged(this, sa);

            // Notify COM event listeners
            StatusUpdate(sa.Message, sa.ExceptionThrown == null ? null : sa.ExceptionThrown.ToString());

        }

        /// <summary>
        /// Create Event Source for "Application" log.  If the Source name already exists, the log
        /// name to which it's mapped is returned. Requires "Unrestricted" domain. Otherwise, you get:
        /// "Security error, Request for the permission of type 'System.Diagnostics.EventLogPermission.."
        /// </summary>
        private void CreateEventSource()
        {
            EventLog applicationLog = new EventLog(EVENT_LOG_WINDOWS_APPLICATION);
            // Creating a source needs rights to the event log. Failures surface at the caller's
            // catch, and the dialog still opens.
            if (!EventLog.SourceExists(EventLogSource))
            {
                // You only need create once, otherwise you get
                // - Cannot create a log source which maps to both 'Application' and 'IxvoVexScale'.
                EventLog.CreateEventSource(EventLogSource, EVENT_LOG_WINDOWS_APPLICATION);
                WriteEventLog("Created Source", EventLogEntryType.Information);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The Dispose pattern from MSDN
        /// to release Unmanaged objects
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            StopThreadCheckBlank();
            StopScales();
        }

        /// <summary>
        /// IDisposable Dispose Pattern from MSDN
        /// </summary>
        public void Dispose()
        {
            // Call protected Dispose(bool)
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IObjectSafety Members

        // Added to satisfy the tougher security with regard to calling managed .NET code from scripting.
        // This is necessary for IE 7 and later (or Security Update 896458-v2 (10 June 2008) for IE6) for calls to SetInterfaceSafetyOptions even when you use ClassInterfaceType.AutoDispatch 
        int IObjectSafety.GetInterfaceSafetyOptions( ref Guid riid,  out int pdwSupportedOptions,out int pdwEnabledOptions)      {
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER |INTERFACESAFE_FOR_UNTRUSTED_DATA;
            return S_OK;
        }

        int IObjectSafety.SetInterfaceSafetyOptions( ref Guid riid,  int dwOptionSetMask,  int dwEnabledOptions)
        {
            return S_OK;
        }

        #endregion

    }
}
