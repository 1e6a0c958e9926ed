/*
 * Wraps a ScaleInput source, either USB hardware or a file, and republishes its events as this
 * scale's own. Each constructor picks the source. InitInput then subscribes to the source's
 * reading and status events, initializes it and starts a thread running its Listen method. Each
 * reading is cached for CurrentReading before being forwarded, and Dispose unsubscribes and stops
 * listening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;

namespace TalveTro
{
    class ScaleUSBProPlus : IScale
    {
        public const string SCALE_SERIALIZATION_CLASS = "ScaleUSBProPlus";
        ScaleInput _scaleInput;
        ScaleReading _sr = new ScaleReading(ScaleErrors.NoScaleInstalled);

        public ScaleUSBProPlus()
        {
            // The USB input receives a null init array, whereas the file constructors pass a
            // one-element array holding the file name.
            InitInput(new ScaleInputUSBSiLabs(), null);
        }
 
        internal ScaleUSBProPlus(string FileName)
        {
         // The ESC protocol is used when no protocol is given.
         InitInput(new ScaleInputFile(ScaleProtocolType.EscProtocol),FileName );
        }

        internal ScaleUSBProPlus(string FileName, ScaleProtocolType protocol)
        {
            InitInput(new ScaleInputFile(protocol), FileName);
        }
        
        ~ScaleUSBProPlus()
        {
            Dispose(false);
        }

        protected void Dispose(bool disposing)
        {
            _scaleInput.ReadingChanged -= new ReadingChangedHandler(_scaleInput_ReadingChanged);
            _scaleInput.StatusChanged -= new StatusChangedHandler(_scaleInput_StatusChanged);
            _scaleInput.StopListening();
        }

        private void InitInput(ScaleInput input, params string[] InitData)
        {
            _scaleInput = input;
            // Handlers are attached before Init and before the listener thread starts, so no event
            // raised by either is missed.
            _scaleInput.ReadingChanged += new ReadingChangedHandler(_scaleInput_ReadingChanged);
            _scaleInput.StatusChanged += new StatusChangedHandler(_scaleInput_StatusChanged);
            _scaleInput.Init(InitData);
            string initData = null;
            if (InitData != null)
            {
                initData = String.Join(",", InitData);
            }
            // The listener is a foreground thread, so it keeps the process alive while Listen is
            // still running.
            Thread thr = new Thread(ListenForInput);
            thr.Name = String.Format("ScaleUSBProPlus.ListenForInput {0} init({1}) ", _scaleInput.ToString(), initData);
            thr.Start();
        }

        void _scaleInput_StatusChanged(object sender, ScaleStatusArgs e)
        {
            if (this.StatusChanged != null)
            {
                // The event is forwarded with the input as the sender rather than this object, so
                // handlers see the input as the source.
                StatusChanged(sender, e);
            }
        }

        private void ListenForInput()
        {
            _scaleInput.Listen();
        }

        void _scaleInput_ReadingChanged(object sender, ReadingChangedArgs e)
        {
            // The reading is cached before forwarding so handlers that call CurrentReading get the
            // new value.
            _sr = e.Reading;
            if (this.ReadingChanged != null)
            {
                ReadingChanged(sender, e);
            }
        }

        #region IScale Members

        public event ReadingChangedHandler ReadingChanged;
        public event StatusChangedHandler StatusChanged;

        public ScaleReading CurrentReading()
        {
            return _sr;
        }

        public Dictionary<string, string> AboutInfo()
        {
            Dictionary<string, string> odict = new Dictionary<string, string>();
            // Dictionary.Add throws on a duplicate key, so an input that reports its own "USB
            // Scales" key would make this method throw.
            odict.Add("USB Scales", "Present");
            Dictionary<string, string> idict = _scaleInput.AboutInfo();
            foreach (string key in idict.Keys)
            {
                odict.Add(key, idict[key]);
            }
            return odict;
        }

        public void ClearReadings()
        {	  
        }

        public void SetDateTime(DateTime value)
        {}

        public void SetPatientData(ScaleReading sr) { }

        public XmlNode Serialized()
        {
            XmlDocument odoc = new XmlDocument();
            // Only the type is written, so the file name and protocol of a file-based scale are
            // not kept.
            odoc.LoadXml(String.Format(@"<{0} {1}='{2}' />", "Scale", "Type", SCALE_SERIALIZATION_CLASS));
            return odoc.DocumentElement;
        }

        public ScaleProtocolType ProtocolType()
        {
            // The protocol comes from the input's protocol object. EscProtocol is returned only
            // when no input is set.
            return (_scaleInput != null) ? _scaleInput.ScaleProtocol.ProtocolType() : ScaleProtocolType.EscProtocol;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Finalization is suppressed only after handlers are removed and listening has
            // stopped, so the finalizer does not repeat that work.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
