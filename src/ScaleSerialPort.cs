using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;

namespace TalveTro
{
    class ScaleSerialPort
    : IScale, IDisposable
    {
        public const string SCALE_SERIALIZATION_CLASS = "ScaleSerialPort";  // used to create instance of me
        internal const string SERIAL_ATTRIB_COMPORT   = "Com";
        internal const String SERIAL_ATTRIB_FILE      = "File";
        internal const String SERIAL_ATTRIB_BAUDRATE  = "Baud";
        private ScaleInput _scaleInput;
        /// <summary>
        /// Until the first reading arrives, CurrentReading returns this NoScaleInstalled error
        /// reading.
        /// </summary>
        private ScaleReading _sr = new ScaleReading(ScaleErrors.NoScaleInstalled);
        internal String ComPort { get { return _ComPort; } }
        private String _ComPort;
        private String _File;
        private ScaleProtocolType _ProtocolType = ScaleProtocolType.EscProtocol;

        /// <summary>
        /// created from BeginListening
        /// </summary>
        /// <param name="ComPort"></param>
        /// <param name="BaudRate"></param>
        internal ScaleSerialPort(String ComPort, int BaudRate)
        {
            // A baud rate of 2400 selects the STX protocol; any other rate keeps the ESC default.
            if( BaudRate == ScaleProtocolStx.DEFAULT_BAUD_RATE )
            {
                this._ProtocolType = ScaleProtocolType.StxProtocol;
            }
            this._ComPort = ComPort;
            // Passing null to a params array passes a null array, not an array holding null, so
            // InitString stays null.
            InitInput(new ScaleInputSerialPort(this._ComPort, this._ProtocolType), null);
        }
        /// <summary>
        /// when created from xml (serialized)
        /// </summary>
        /// <param name="eleScale"></param>
        public ScaleSerialPort(XmlNode eleScale)
        {
            int BaudRate = 0;
            XmlAttribute attrib;
            attrib = eleScale.Attributes[SERIAL_ATTRIB_BAUDRATE];
            if (attrib != null)
            {
                // If the value does not parse, BaudRate stays 0, so the ESC protocol is kept.
                Int32.TryParse(attrib.Value, out BaudRate);
                if( BaudRate == ScaleProtocolStx.DEFAULT_BAUD_RATE )
                {
                    this._ProtocolType = ScaleProtocolType.StxProtocol;
                }
            }
            // A File attribute takes precedence over Com. The early return leaves _ComPort null,
            // so the thread name and AboutInfo show no port.
            attrib = eleScale.Attributes[SERIAL_ATTRIB_FILE];
            if (attrib != null)
            {
                ScaleInputFile input = new ScaleInputFile(this._ProtocolType);
                this._File = attrib.Value;
                InitInput( input, attrib.Value);
                return;
            }
            attrib = eleScale.Attributes[SERIAL_ATTRIB_COMPORT];
            if (attrib != null)
            {
                this._ComPort = attrib.Value;
            }
            InitInput(new ScaleInputSerialPort(this._ComPort, this._ProtocolType), null);
        }
        /// <summary>
        /// inits _scaleInput, wires _scaleInput events to me, 
        /// spins up thread for listening
        /// </summary>
        /// <param name="input"></param>
        /// <param name="InitData"></param>
        private void InitInput(ScaleInput input, params String[] InitData)
        {
            this._scaleInput = input;
            // Handlers are attached before Init and before the thread starts, so events raised
            // during either are not lost.
            this._scaleInput.ReadingChanged += new ReadingChangedHandler(_scaleInput_ReadingChanged);
            this._scaleInput.StatusChanged += new StatusChangedHandler(_scaleInput_StatusChanged);
            this._scaleInput.FixProtocol = true;
            this._scaleInput.Init(InitData);
            String InitString = null;
            if (InitData != null)
            {
                InitString = String.Join(",", InitData);
            }
            // Listen blocks until the feed ends, so it runs on its own thread.
            Thread tListen = new Thread(ListenForInput);
            tListen.Name = String.Format("ScaleSerialPort.ListenForInput {0} init({1}) ", this._ComPort, InitString);
            tListen.Start();
        }
        private void _scaleInput_StatusChanged(object sender, ScaleStatusArgs e)
        {
            if (StatusChanged != null)
            {
                StatusChanged(sender, e);
            }
        }

       
        /// <summary>
        /// _scaleInput can generate events before sending to us, so by the time it returns we're 
        /// had that last event. 
        /// 
        /// Listen() is a blocking call so will return when feed is finished. Since it's inside
        /// a thread that's spun up for the purpose, we're not blocking the main thread.
        /// 
        /// Anyone trying to shut us down uses the Dispose method, which is part of the IScale interface.
        /// </summary>
        private void ListenForInput()
        {
            this._scaleInput.Listen();
        }
        private void _scaleInput_ReadingChanged(object sender, ReadingChangedArgs e)
        {
            // The stored reading is updated before listeners run, so a listener calling
            // CurrentReading sees the new value.
            this._sr = e.Reading;
            if (ReadingChanged != null)
            {
                ReadingChanged(sender, e);
            }
        }

        public event ReadingChangedHandler ReadingChanged;
        public event StatusChangedHandler StatusChanged;
        #region IScale methods
        public ScaleReading CurrentReading()
        {
            return _sr;
        }
        public Dictionary<String, String> AboutInfo()
        {
            Dictionary<String, String> dict = new Dictionary<string, string>();
            dict.Add("COM Port", String.Format("{0} {1}", _ComPort, _ProtocolType));
            return dict;
        }
        #region Dead methods
        public void ClearReadings()
        {
        }
        public void SetDateTime(DateTime value)
        {
        }
        public void SetPatientData(ScaleReading sr)
        {
        }
        public XmlNode Serialized()
        {
            XmlDocument doc = new XmlDocument();
            // The Type attribute names this class so the reader can recreate it, and a File scale
            // keeps its File. Baud is derived from the protocol, not kept as read.
            doc.LoadXml(String.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}'/>", "Scale", "Type", SCALE_SERIALIZATION_CLASS, this._File != null ? ScaleSerialPort.SERIAL_ATTRIB_FILE : ScaleSerialPort.SERIAL_ATTRIB_COMPORT, this._File ?? this._ComPort, ScaleSerialPort.SERIAL_ATTRIB_BAUDRATE, ScaleInput.BaudRateFromProtocol(this._ProtocolType)));
            return doc.DocumentElement;
        }
        #endregion
        public ScaleProtocolType ProtocolType()
        {
            return this._ProtocolType;
        }
        #region IDisposable
        /// <summary>
        /// lets _scaleInput know to quit listening, and tells _scaleInput 
        /// to let go of this object.
        /// 
        /// may be called from Dispose
        /// </summary>
        ~ScaleSerialPort()
        {
            Dispose(false);
        }
        /// <summary>
        /// may be called from ~
        /// </summary>
        protected void Dispose(Boolean disposing)
        {
            if (this._scaleInput != null)
            {
                // Removing a new delegate instance works because delegates compare equal by target
                // and method.
                this._scaleInput.ReadingChanged -= new ReadingChangedHandler(_scaleInput_ReadingChanged);
                this._scaleInput.StatusChanged -= new StatusChangedHandler(_scaleInput_StatusChanged);
                this._scaleInput.StopListening();
                // Clearing the field makes repeated Dispose calls do nothing.
                this._scaleInput = null;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, the finalizer would only repeat the same work.
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion

    }
}
