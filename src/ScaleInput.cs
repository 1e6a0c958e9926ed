/*
 * Reads weighing-scale data from a byte source and raises it as reading and status events. The
 * abstract ScaleInput owns one protocol object. Each subclass collects raw bytes from a file, a
 * serial port or a USB driver, passes the growing buffer to ScanForReadingEnd, and removes the
 * prefix the protocol reports as consumed. The protocol's ReadingChanged, StatusChanged and
 * SuspectByteStream events come back through ScaleInput. It drops empty and repeated readings and
 * reports each distinct exception once. Unless FixProtocol is set, it toggles between the STX and
 * ESC protocols when the stream looks wrong. The USB class polls the device count and runs one
 * nested ScaleInput per device, each on its own thread, and relays their events as its own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.IO;

namespace TalveTro
{
    [System.Runtime.InteropServices.ComVisible( false )]
    public class ScaleException : Exception
    {
        /// <summary>
        /// Carries only a message to the base Exception.
        /// </summary>
        public ScaleException(string Message)
            : base(Message)
        {
        }
    }


    /// <summary>
    /// Base for every scale input source. The constructor reads the dump settings and creates the
    /// protocol, and that path calls the virtual SwitchProtocol. Subclass field initializers have
    /// run by then, but subclass constructor bodies have not, so an override can see fields such as
    /// ComPort or USBDevice still unset.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible( false )]
    public abstract class ScaleInput
    {
        /// <summary>
        /// The placeholder is filled with the construction time formatted as yyyyMMddhhmmss, giving
        /// one dump log per instance.
        /// </summary>
        internal const string DUMP_FILE_NAME_TEMPLATE = @"TalveTro.Dump.{0}.log";
        #region Dump to .log file

        /// <summary>
        /// Folder taken from HOScaleConfig.ConfigFolder, which also holds the dump log.
        /// </summary>
        string _DumpFilePath;
        /// <summary>
        /// Full path of the dump log. It is fixed in SetDumpOption, and DumpBytes appends to it.
        /// </summary>
        string _fileDump = null;
        /// <summary>
        /// When true, every protocol switch also appends the suspect bytes to the dump log.
        /// </summary>
        bool _DumpProtocolSwitching;
        /// <summary>
        /// Full text of the last exception passed to HandleException, used to report a repeated
        /// identical exception only once.
        /// </summary>
        string _LastException;
        
        #endregion

        /// <summary>
        /// When true, usingProtocol_SuspectByteStream ignores suspect streams and the current
        /// protocol is kept.
        /// </summary>
        internal bool FixProtocol;

        /// <summary>
        /// Clone of the last reading raised by NotifyReading, used to drop repeats. It is null
        /// until the first reading is raised.
        /// </summary>
        ScaleReading PreviousReading;

        /// <summary>
        /// The public constructor always starts with the STX protocol.
        /// </summary>
        public ScaleInput()
        {
            InitInput( ScaleProtocolType.StxProtocol );
        }

        internal ScaleInput( ScaleProtocolType scaleProtocolType )
        {
            InitInput( scaleProtocolType );
        }

        /// <summary>
        /// Clears the exception filter, loads the dump settings, then builds the protocol, which
        /// also gives the subclass its first SwitchProtocol call.
        /// </summary>
        private void InitInput( ScaleProtocolType scaleProtocolType )
        {
            _LastException = null;
            SetDumpOption();
            SetProtocol( scaleProtocolType );
        }

        private void SetDumpOption()
        {
            // A new HOScaleConfig is read on each construction, so every instance picks up the
            // current dump switch and folder.
            HOScaleConfig hoScaleConfig = new HOScaleConfig();
            _DumpProtocolSwitching = hoScaleConfig.DumpProtocolSwitching;
            _DumpFilePath = hoScaleConfig.ConfigFolder;
            _fileDump = Path.Combine(DumpFilePath, String.Format(DUMP_FILE_NAME_TEMPLATE, DateTime.Now.ToString("yyyyMMddhhmmss")));
        }

        /// <summary>
        /// The meaning of data is per subclass: the file input takes data[0] as its file name, and
        /// the serial and USB inputs ignore it.
        /// </summary>
        public abstract bool Init( params string[] data );
        /// <summary>
        /// The file input blocks in a loop until StopListening. The serial and per-device USB
        /// inputs start a thread and return. The USB SiLabs input polls the device count on the
        /// calling thread.
        /// </summary>
        public abstract void Listen();
        public abstract void StopListening();
        public abstract Dictionary<string, string> AboutInfo();

        #region events

        /// <summary>
        /// Backing delegate for ReadingChanged, kept as a field so NotifyReading can test it for
        /// null and invoke it directly.
        /// </summary>
        ReadingChangedHandler ReadingChangedEvent;
        public event ReadingChangedHandler ReadingChanged
        {
            add
            {
                this.ReadingChangedEvent += value;
            }
            remove
            {
                this.ReadingChangedEvent -= value;
            }
        }

        /// <summary>
        /// Backing delegate for StatusChanged, invoked directly by the notify, status and exception
        /// helpers below.
        /// </summary>
        StatusChangedHandler StatusChangedEvent;
        public event StatusChangedHandler StatusChanged
        {
            add
            {
                this.StatusChangedEvent += value;
            }
            remove
            {
                this.StatusChangedEvent -= value;
            }
        }

        #endregion

        #region processIO

        /// <summary>
        /// The return value is the number of leading bytes the protocol has consumed, and each
        /// caller removes that many when it is positive. For example, with 30 bytes buffered and 24
        /// reported, the last 6 stay as the start of the next reading.
        /// </summary>
        internal int ScanForReadingEnd( List<byte> rawBytesList )
        {
            return this.usingProtocol.ScanForReadingEnd( rawBytesList );
        }

        /// <summary>
        /// Sends protocol-encoded command bytes toward the scale. Only the file input writes them
        /// anywhere.
        /// </summary>
        internal abstract void OutputToScale( List<byte> commandBytes );
        internal iScaleProtocol ScaleProtocol { get { return usingProtocol; } }
        #endregion
       

        #region Handle Protocol

       

        /// <summary>
        /// The active protocol. It is replaced on every switch, and the old instance's handlers are
        /// detached first.
        /// </summary>
        iScaleProtocol usingProtocol;

        private void SetProtocol( ScaleProtocolType scaleProtocolType )
        {

            // Detaching stops the outgoing protocol from raising events into this object. Removing
            // with a new delegate works because delegates compare equal by target and method.
            if( usingProtocol != null )
            {
                usingProtocol.SuspectByteStream -= new ProtocolSuspectHandler( usingProtocol_SuspectByteStream );
                usingProtocol.ReadingChanged -= new ReadingChangedHandler( usingProtocol_ReadingChanged );
                usingProtocol.StatusChanged -= new StatusChangedHandler( usingProtocol_StatusChanged );
            }

            // Any type other than StxProtocol gets the ESC protocol.
            if( scaleProtocolType == ScaleProtocolType.StxProtocol )
            {
                usingProtocol = new ScaleProtocolStx();
            }
            else
            {
                usingProtocol = new ScaleProtocolEsc();
            }

            usingProtocol.SuspectByteStream += new ProtocolSuspectHandler( usingProtocol_SuspectByteStream );
            usingProtocol.ReadingChanged += new ReadingChangedHandler( usingProtocol_ReadingChanged );
            usingProtocol.StatusChanged += new StatusChangedHandler( usingProtocol_StatusChanged );

            // Lets the subclass reconfigure its transport for the new protocol. This also runs
            // during construction.
            SwitchProtocol( usingProtocol );
        }

        internal virtual void SwitchProtocol( iScaleProtocol protocol )
        {
        }

        /// <summary>
        /// A null or empty encoding means the command has no bytes for this protocol, and nothing
        /// is sent.
        /// </summary>
        public void SendCommand( ScaleCommands command )
        {
            List<byte> commandBytes = usingProtocol.ScaleCommand( command );
            if( commandBytes != null && commandBytes.Count>0)
                OutputToScale( commandBytes );
        }

        public void SetStoredData( ScaleReading patientReading )
        {
        }

        /// <summary>
        /// Handles the protocol's report of a stream it cannot parse. It announces the switch,
        /// optionally dumps the bytes, then replaces the protocol through SetProtocol, which
        /// detaches this handler from the protocol that raised the event.
        /// </summary>
        private void usingProtocol_SuspectByteStream( object sender, ProtocolSuspectArgs e )
        {
            if( !FixProtocol )
            {
                // {1} is the protocol being left and {0} the protocol's message, giving for
                // example "Switching EscProtocol:" followed by the message.
                string dumpLine = String.Format( "Switching {1}:{0}", e.Message, usingProtocol.ProtocolType() );
                DisplayStatus( dumpLine );
                if( _DumpProtocolSwitching )
                {
                    DumpBytes( dumpLine, e );
                }
                // try switching protocol flags
                ScaleProtocolType currentProtocol = usingProtocol.ProtocolType();
                // Starts from ESC so that STX and any other type move to ESC, and only ESC moves
                // back to STX.
                ScaleProtocolType newProtocol = ScaleProtocolType.EscProtocol;
                
                if( currentProtocol == ScaleProtocolType.EscProtocol )
                    newProtocol = ScaleProtocolType.StxProtocol;

                SetProtocol( newProtocol );
            }
        }

        internal string DumpFilePath { get { return _DumpFilePath; } }

        /// <summary>
        /// Appends the status line and a hex dump of the suspect bytes, 16 bytes per line: an
        /// 8-digit hex offset, two hex digits per byte, then the bytes as characters. One
        /// 78-character template is reused and overwritten for each line.
        /// </summary>
        private void DumpBytes( string dumpLine, ProtocolSuspectArgs e )
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine( dumpLine );
            int byteCount = e.ByteStream.Length;
            // Layout: columns 0-7 hold the offset and hex pairs start at 11, 3 apart, with one
            // extra space after the ninth byte (j == 8), so the last pair sits at 57-58.
            // Characters fill 60-75, and CR LF sit at 76-77.
            char[] hexTemplate = new char[78];
            for( int i = 0; i < 75; i++ ) hexTemplate[i] = ' ';
            hexTemplate[76] = '\r'; hexTemplate[77] = '\n';
            for( int offset = 0; offset < byteCount; offset += 16 )
            {
                // Write left hand address
                hexTemplate[0] = HexChar( offset >> 28 );
                // Each shift brings the next lower nibble into range and HexChar masks it to 4
                // bits, so offset 0x130 prints as 00000130.
                hexTemplate[1] = HexChar( offset >> 24 );
                hexTemplate[2] = HexChar( offset >> 20 );
                hexTemplate[3] = HexChar( offset >> 16 );
                hexTemplate[4] = HexChar( offset >> 12 );
                hexTemplate[5] = HexChar( offset >> 8 );
                hexTemplate[6] = HexChar( offset >> 4 );
                hexTemplate[7] = HexChar( offset );
                int templateOffset = 11;
                int asciiOffset = 60;
                // Iterate bytes
                for( int j = 0; j < 16; j++ )
                {
                    // Past the end of the stream the rest of the last line is blanked, so bytes
                    // from the previous line do not show through.
                    if( offset + j >= byteCount )
                    {
                        hexTemplate[templateOffset] = ' ';
                        hexTemplate[templateOffset + 1] = ' ';
                        hexTemplate[asciiOffset] = ' ';
                    }
                    else
                    {
                        byte b = e.ByteStream[offset + j];
                        // PadLeft keeps two digits: byte 0x0A formats as "A" and is padded to
                        // "0A".
                        string hexString = b.ToString( "X" ).PadLeft( 2, '0' );
                        char[] hexChars = hexString.ToCharArray();
                        hexTemplate[templateOffset] = hexChars[0];
                        hexTemplate[templateOffset + 1] = hexChars[1];
                        // Bytes below 32 show as a middle dot, and bytes 32-255 are cast straight
                        // to a char.
                        hexTemplate[asciiOffset] = (char)( b >= 32 ? (int)b : '·' );
                    }
                    templateOffset += ( j == 8 ) ? 4 : 3;
                    asciiOffset++;
                }
                sb.Append( hexTemplate );
            }

            // Appends, so every switch adds to the same log for this instance. No exception is
            // caught here.
            System.IO.File.AppendAllText( _fileDump, sb.ToString() );
        }

        /// <summary>
        /// Maps the low 4 bits to '0'-'9' or 'A'-'F'. For example, 27 &amp; 0xf = 11 gives 'B'.
        /// </summary>
        static char HexChar( int value )
        {
            value &= 0xf;
            if( value <= 9 ) return (char)( '0' + value );
            return (char)( 'A' + ( value - 10 ) );
        }

        /// <summary>
        /// Forwards protocol status with the protocol as sender, while NotifyStatusChanged and
        /// DisplayStatus use this object.
        /// </summary>
        private void usingProtocol_StatusChanged( object sender, ScaleStatusArgs e )
        {
            if( StatusChangedEvent != null )
                StatusChangedEvent( sender, e );
        }

        private void usingProtocol_ReadingChanged( object sender, ReadingChangedArgs e )
        {
            NotifyReading( e.Reading );
        }

        /// <summary>
        /// Raises ReadingChanged only when there is a subscriber, the reading has a non-zero weight
        /// or height or an error, and it is not Equal to the last raised reading. A zero reading
        /// without an error is neither raised nor stored, and nothing is stored while there are no
        /// subscribers.
        /// </summary>
        internal void NotifyReading( ScaleReading sr )
        {
            if( ReadingChangedEvent != null )
            {
                if( sr.Weight != 0.0 || sr.Height != 0.0 || sr.Error != ScaleErrors.NoError )
                {
                    if( !sr.Equals( this.PreviousReading ) )
                    {
                        // A clone, not sr itself, is kept for the next comparison.
                        PreviousReading = sr.Clone();
                        ReadingChangedArgs e = new ReadingChangedArgs( sr );
                        ReadingChangedEvent( this, e );
                    }
                }
            }
        }

        internal void NotifyStatusChanged( ScaleStatusArgs e )
        {
            if( StatusChangedEvent != null )
                StatusChangedEvent( this, e );
        }

        /// <summary>
        /// Compares ToString(), which includes the stack trace, so a loop hitting the same failure
        /// every 20 ms reports it once. A different exception in between makes the first one
        /// reportable again. The text is recorded even with no subscriber.
        /// </summary>
        internal void HandleException( Exception ex )
        {
            if( ex.ToString() != _LastException )
            {
                _LastException = ex.ToString();
                if( StatusChangedEvent != null )
                {
                    ScaleStatusArgs e = new ScaleStatusArgs( ex );
                    StatusChangedEvent( this, e );
                }
            }
        }

        internal void DisplayStatus( string message )
        {
            if( StatusChangedEvent != null )
            {
                ScaleStatusArgs e = new ScaleStatusArgs(message);
                StatusChangedEvent(this, e);
            }

        }

        /// <summary>
        /// For example: "Starting Listening on Thread 7 [ScaleInputSerialPort.ListenForInputThread
        /// COM3]".
        /// </summary>
        internal void DisplayThreadStatus( String status, Thread forThread )
        {
            DisplayStatus( String.Format( "{0} on Thread {1} [{2}]", status, forThread.ManagedThreadId, forThread.Name ) );
        }
        #endregion

        /// <summary>
        /// Any protocol other than STX takes the ESC default rate.
        /// </summary>
        internal static int BaudRateFromProtocol( ScaleProtocolType protocol )
        {
            switch( protocol )
            {
                case ScaleProtocolType.StxProtocol:
                    return ScaleProtocolStx.DEFAULT_BAUD_RATE;
                default:
                    return ScaleProtocolEsc.DEFAULT_BAUD_RATE;
            }
        }
    }

    #region class ScaleInputFile - for debug and test purposes when scale not present - do a dump first

    /// <summary>
    /// Reads scale bytes from a file instead of a device. Each poll reads the whole file and then
    /// deletes it, and commands are written to the same name with ".out" appended.
    /// </summary>
    class ScaleInputFile : ScaleInput
    {
        string _fileName;
        bool _stopListening;

        /// <summary>
        /// Bytes read but not yet consumed by the protocol, so a reading split across two files is
        /// joined.
        /// </summary>
        List<byte> _readBytes = new List<byte>();
        public ScaleInputFile( ScaleProtocolType protocol ) : base( protocol ) { }
        public override bool Init( params string[] data )
        {
            // The file name must be passed, because data[0] on an empty array throws
            // IndexOutOfRangeException.
            this._fileName = data[0];
            return true;
        }
        public override Dictionary<string, string> AboutInfo()
        {
            Dictionary<string, string> returnString = new Dictionary<string, string>();

            returnString.Add( "File", this._fileName );
            return returnString;
        }

       
        internal string OutputFile { get { return String.Format( "{0}.out", _fileName ); } }

        /// <summary>
        /// Blocks the calling thread, polling every 20 ms until StopListening sets the flag from
        /// another thread. Errors go to HandleException and the loop carries on.
        /// </summary>
        public override void Listen()
        {
            while( !_stopListening )
            {
                try
                {
                    if( this.ReadBytesFromFile( this._fileName ) )
                    {
                        int eof = ScanForReadingEnd( _readBytes ); 
                        if( eof > 0 ) _readBytes.RemoveRange( 0, eof );
                    }
                }
                catch( Exception ex )
                {
                    HandleException( ex );
                }
                Thread.Sleep( 20 );
            }
        }

        private bool ReadBytesFromFile( string FileName )
        {
            // Deleting right after reading means each write to the file is processed once. An
            // empty file is still deleted and counts as no data.
            if( File.Exists( FileName ) )
            {
                try
                {
                    byte[] fileBytes = File.ReadAllBytes( FileName );
                    File.Delete( FileName );
                    if( fileBytes.Length > 0 )
                    {
                        _readBytes.AddRange( fileBytes );
                        return true;
                    }
                }
                catch( Exception ex )
                {
                    HandleException( ex );
                }
            }
            return false;
        }

        /// <summary>
        /// Errors are reported through HandleException rather than thrown. The result is false in
        /// every case, and OutputToScale ignores it.
        /// </summary>
        private bool WriteBytesToFile( string FileName, byte[] fileBytes )
        {
            try
            {
                File.WriteAllBytes( FileName, fileBytes );
            }
            catch( Exception ex )
            {
                HandleException( ex );
            }
            return false;
        }

        public override void StopListening()
        {
            _stopListening = true;
        }


        internal override void OutputToScale( List<byte> commandBytes )
        {
            WriteBytesToFile( this.OutputFile, commandBytes.ToArray() );

        }
    }
    #endregion
 

   #region ScaleInputSerialPort - Comm port version

    /// <summary>
    /// Reads a serial port on a background thread, reopening it after failures. Baud rate, parity
    /// and stop bits come from the current protocol.
    /// </summary>
    class ScaleInputSerialPort : ScaleInput
    {
        /// <summary>
        /// Port name passed to the constructor. It is assigned in the constructor body, after the
        /// base constructor has already run.
        /// </summary>
        string ComPort;
        SerialPort sp;

        /// <summary>
        /// Volatile so the listening thread sees the write made by StopListening on another thread.
        /// </summary>
        volatile bool _stopListening;
        Thread ListenForInputThread;

        List<byte> _readBytes = new List<byte>();

        public ScaleInputSerialPort( String comPort, ScaleProtocolType protocol ) : base( protocol ) 
        { 
            this.ComPort = comPort;
        }

        public override Dictionary<string, string> AboutInfo()
        {
            Dictionary<string, string> returnString = new Dictionary<string, string>();

            return returnString;
        }

        public override bool Init( params string[] data )
        {
            // The port is created here, so Init must run before Listen, which reads sp.PortName.
            // SwitchProtocol is called again to apply the current protocol's settings to the new
            // port.
            sp = new SerialPort();           
            sp.PortName     = ComPort;
            SwitchProtocol( this.ScaleProtocol );
            sp.ReadTimeout  = 10;
           
            return true;
        }

        /// <summary>
        /// A protocol switch sets the port to the new protocol's baud rate, parity and stop bits,
        /// and drops the bytes read at the old ones. Before Init there is no port to set.
        /// </summary>
        internal override void SwitchProtocol( iScaleProtocol protocol )
        {
            if( sp != null )
            {
                sp.BaudRate = protocol.DefaultBaudRate();
                sp.Parity   = protocol.Parity();
                sp.StopBits = protocol.StopBits();
                _readBytes  = new List<byte>();
            }
        }

        /// <summary>
        /// Returns at once. Reading happens on the named thread, which is kept so StopListening can
        /// join it.
        /// </summary>
        public override void Listen()
        {
            ListenForInputThread = new Thread( ListenForInput );
            ListenForInputThread.Name = String.Format( "ScaleInputSerialPort.ListenForInputThread {0}", sp.PortName );
            DisplayThreadStatus( "Starting Listening", this.ListenForInputThread );
            ListenForInputThread.Start();
        }

        /// <summary>
        /// The outer loop opens the port, and the inner loop drains BytesToRead into the buffer and
        /// lets the protocol consume complete readings. When Open or the loop throws, it waits up
        /// to half a second (50 × 10 ms, cut short by a stop) and reopens.
        /// </summary>
        private void ListenForInput()
        {
            while( !_stopListening )
            {
                try
                {
                    // Every open starts from an empty buffer, so a partial reading from before a
                    // failure is not joined to new data.
                    _readBytes = new List<byte>();
                    sp.Open();
                    while( !_stopListening )
                    {
                        int wait = sp.BytesToRead;
                        if( wait > 0 )
                        {
                            try
                            {
                                byte[] readBytes = new byte[wait];
                                // Reads the number of bytes the port reported as waiting, so the
                                // read normally returns without waiting for the 10 ms timeout.
                                sp.Read( readBytes, 0, wait );
                                _readBytes.AddRange( readBytes );
                                int endOfReading = ScanForReadingEnd( _readBytes );
                                if( endOfReading > 0 ) _readBytes.RemoveRange( 0, endOfReading );
                            }
                            catch( Exception ex )
                            {
                                HandleException( ex );
                            }
                        }
                        else
                            Thread.Sleep( 20 );
                    }
                    // Reached when the stop flag ends the inner loop.
                    sp.Close();
                }
                catch( Exception ex )
                {
                    HandleException( ex );
                }

                // if the while loop terminates and we have not stopped listening pause for 1/2 second and carry on. 
                try
                {
                    // Sleeps in 10 ms steps so a stop request ends the pause quickly.
                    for( int i = 0; !_stopListening && i < 50; i++ )
                        Thread.Sleep( 10 );
                }
                catch( ThreadAbortException )
                {
                    break;
                }
                catch( Exception ex )
                {
                    HandleException( ex );
                }
            }
           
        }

        /// <summary>
        /// Sets the flag, gives the thread 200 ms to leave its loops, then aborts it and closes and
        /// disposes the port. A second call finds no thread and only reports "Already stopped
        /// listening".
        /// </summary>
        public override void StopListening()
        {
            _stopListening = true;
            if( ListenForInputThread != null )
            {
                DisplayThreadStatus( "Stopping Listening", this.ListenForInputThread );
                try
                {
                    ListenForInputThread.Join( 200 );
                    ListenForInputThread.Abort();
                    ListenForInputThread = null;
                }
                catch( Exception ex )
                {
                    HandleException( ex );
                }
                finally
                {
                    if( sp != null )
                    {
                        try
                        {
                            if( sp.IsOpen )
                                sp.Close();
                            sp.Dispose();
                            GC.SuppressFinalize( sp );
                        }
                        catch( Exception ex )
                        {
                            HandleException( ex );
                        }
                        sp = null;
                    }
                }
            }
            else
                DisplayStatus( "Already stopped listening" );
        }

        internal override void OutputToScale( List<byte> commandBytes )
        {
        }
    }
    #endregion

    /// <summary>
    /// Watches the SiLabs USBXpress driver for the number of attached devices and runs one
    /// ScaleOnUSBPort per device index, merging their readings and statuses into its own events.
    /// This object is built through the public constructor, so its own protocol is STX.
    /// </summary>
    class ScaleInputUSBSiLabs : ScaleInput
    {
        public override bool Init( params string[] data ) { return true; }
        /// <summary>
        /// Each port's keys are prefixed with its index, so the first port's "Protocol" becomes
        /// "USB0:Protocol".
        /// </summary>
        public override Dictionary<string, string> AboutInfo()
        {
            Dictionary<string, string> returnString = new Dictionary<string, string>();

            returnString.Add( "Number Of USB Scales", this.PreviousDevicesDetected.ToString() );
            for( int i = 0; i < USBPorts.Count; i++ )
            {
                Dictionary<string, string> about = this.USBPorts[i].AboutInfo();
                foreach( string key in about.Keys )
                    returnString.Add( String.Format( "USB{0}:{1}", i, key ), about[key] );
            }
            return returnString;
        }

        /// <summary>
        /// Ends the polling loop in Listen. StopListening sets it while holding the USBPorts lock.
        /// </summary>
        volatile bool _stopListening;

        #region ScaleOnUSBPort

        /// <summary>
        /// Handles one USB device index, read by its own thread through its own SLUSBXpress
        /// instance. A protocol switch only raises _newProtocol. The thread then closes the device
        /// and reopens it at the new protocol's baud rate.
        /// </summary>
        class ScaleOnUSBPort : ScaleInput
        {
            int      USBDevice;
            /// <summary>
            /// Handle filled by SI_Open for the current session. StopListening resets it to zero.
            /// </summary>
            IntPtr   DeviceHandle;

            volatile bool _stopListening;
            /// <summary>
            /// Set by SwitchProtocol and cleared after each SI_Open. The read loop breaks on it so
            /// the device is reopened for the new protocol.
            /// </summary>
            volatile bool _newProtocol;
            Thread ListenForInputThread;

            public ScaleOnUSBPort( int usbDevice, ScaleProtocolType protocol ) : base(protocol) 
            {
                this.USBDevice = usbDevice;
            }

            internal override void SwitchProtocol( iScaleProtocol protocol )
            {
                // needs to be set to new baudrate etc
                _newProtocol = true;
            }

            List<byte> _readBytes = new List<byte>();
            /// <summary>
            /// Asks the driver how many bytes are queued and reads exactly that many. True means
            /// they were appended. A failed or short read, such as 10 of 12 bytes, is shown as a
            /// status, and those bytes are dropped.
            /// </summary>
            private bool ReadBytesFromPort( SLUSBXpress slUSBExpress )
            {
                uint nrOfRXChars = 0, nrOfTXChars = 0;
                int SI_BytesRead = 0;
                int ret = slUSBExpress.SI_CheckRXQueue( this.DeviceHandle, ref nrOfRXChars, ref nrOfTXChars ); // Check # of available Bytes 
                if( SLUSBXpress.USBIsOK( ret ) && nrOfRXChars > 0 ) // Check if request executes OK - note lost usb connection can carry on returning zero
                {
                    int bytesToRead = (int)nrOfRXChars;
                    byte[] readBytes = new byte[bytesToRead];
                    // Passing readBytes[0] by ref gives the driver the start of the array.
                    // bytesToRead is at least 1 here, so the index exists.
                    ret = slUSBExpress.SI_Read( DeviceHandle, ref readBytes[0], bytesToRead, ref SI_BytesRead, 0 ); // Read from port  
                    if( !SLUSBXpress.USBIsOK( ret ) || bytesToRead != SI_BytesRead )
                        this.DisplayStatus( String.Format( "USB[{1}] Status {0} After Read of {2} bytes expected to read {3} bytes" , SLUSBXpress.USBStatusToString( ret ), USBDevice, SI_BytesRead, nrOfRXChars ) );
                    else
                    {
                        _readBytes.AddRange( readBytes );
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Repeats until stopped: open the device, set the baud rate of the current protocol,
            /// read every 20 ms until a stop or a protocol switch, then close. A failed open waits
            /// 500 ms before retrying. The driver wrapper is disposed in finally, including when
            /// the thread is aborted.
            /// </summary>
            private void ListenForInput()
            {
                SLUSBXpress slUSBExpress = null;
                try
                {
                    slUSBExpress = new SLUSBXpress();
                    while( !_stopListening )
                    {
                        _readBytes = new List<byte>();
                        int ret = slUSBExpress.SI_Open( USBDevice, ref DeviceHandle );
                        if( SLUSBXpress.USBIsOK( ret ) )
                        {
                            // Recording success makes the next failed open reportable even with
                            // the same code as an earlier one. Two failures in a row with the same
                            // code are shown once.
                            LastOpenStatus = SLUSBXpress.SI_SUCCESS;
                            ret = slUSBExpress.SI_SetBaudRate( DeviceHandle, this.ScaleProtocol.DefaultBaudRate() );
                            // Cleared once the current protocol's baud rate has been requested,
                            // whether or not the driver accepted it.
                            _newProtocol = false;
                            if( SLUSBXpress.USBIsOK( ret ) )
                                DisplayStatus( String.Format( "USB[{0}] Set baud rate to {1} OK", USBDevice, this.ScaleProtocol.DefaultBaudRate() ) );
                            else
                                DisplayStatus(string.Format( "USB[{0}] Error Status {1} on SI_SetBaudRate",USBDevice,SLUSBXpress.USBStatusToString(ret)));
                            while( !_stopListening )
                            {
                                try
                                {
                                    if( ReadBytesFromPort( slUSBExpress ) )
                                    {
                                        int eof = ScanForReadingEnd( _readBytes );
                                        // Drops the bytes the protocol consumed and keeps any
                                        // partial reading for the next read.
                                        if( eof > 0 ) _readBytes.RemoveRange( 0, eof );
                                    }
                                }
                                catch( Exception ex )
                                {
                                    HandleException( ex );
                                }
                                if( _newProtocol ) 
                                {                     
                                    DisplayStatus( String.Format( "USB[{0}] Switching Protocol on SI_Open Thread:{1}", USBDevice, Thread.CurrentThread.ManagedThreadId ) );
                                    break;
                                }
                                Thread.Sleep( 20 );             // in small chunks to be responsive
                             }
                            ret = slUSBExpress.SI_Close( DeviceHandle );
                        }
                        else
                        {
                            if( ret != LastOpenStatus )
                            {
                                LastOpenStatus = ret;
                                this.DisplayStatus( String.Format( "USB[{0}] Error Status {1} on SI_Open Thread:{2} LastOpenStatus: {3}",
                                    USBDevice, SLUSBXpress.USBStatusToString( ret ), Thread.CurrentThread.ManagedThreadId, this.LastOpenStatus ) );
                            }
                            Thread.Sleep( 500 );    
                        }
                    }
                }
                catch( Exception ex)
                {
                    HandleException( ex );
                }
                finally
                {
                    if( slUSBExpress != null )
                        slUSBExpress.Dispose();
                }
            }
           
            /// <summary>
            /// Last SI_Open result, 0 by default, compared with each failure to avoid repeating the
            /// same message.
            /// </summary>
            int LastOpenStatus;

            public override bool Init( params string[] data ) { return true; }

            public override Dictionary<string, string> AboutInfo()
            {
                Dictionary<string, string> returnString = new Dictionary<string, string>();

                returnString.Add( "Protocol", ScaleProtocol.ProtocolType().ToString() );
                return returnString;
            }

            public override void Listen()
            {
                ListenForInputThread = new Thread( ListenForInput );
                ListenForInputThread.Name = String.Format( "ScaleOnUSBPort.ListenForInputThread USB{0}", USBDevice );
                DisplayThreadStatus( "Starting Listening", this.ListenForInputThread );
                ListenForInputThread.Start();
            }

            /// <summary>
            /// Gives the thread 200 ms to leave its loop, then aborts it. Its sleeps are at most
            /// 500 ms, and the abort is caught and reported in ListenForInput before its finally
            /// disposes the driver wrapper. The thread field is not cleared.
            /// </summary>
            public override void StopListening()
            {
                _stopListening = true;
                if( ListenForInputThread != null )
                {
                    DisplayThreadStatus( "Stopping Listening", this.ListenForInputThread );
                    ListenForInputThread.Join( 200 );
                    ListenForInputThread.Abort();
                }
                else
                    DisplayStatus( "Already stopped listening" );
                DeviceHandle = IntPtr.Zero;
            }

            internal override void OutputToScale( List<byte> commandBytes )
            {
            }
        }
        #endregion
        /// <summary>
        /// Starts at 0, so the first poll that finds any device builds the ports.
        /// </summary>
        int PreviousDevicesDetected = 0;        // to check if needs to be changed if the number of devices detected changes
        SLUSBXpress slUSBExpress;

        /// <summary>
        /// Runs on the calling thread, checking the device count every 20 ms until StopListening.
        /// Each change in the count rebuilds all ports under the lock.
        /// </summary>
        public override void Listen()
        {
            if( slUSBExpress == null )
            {
                slUSBExpress = new SLUSBXpress();
            }
            while( !this._stopListening )
            {
                // check for addition of new scale
                int NumUSBDevices = 0;
                // StopListening takes the same lock, so a poll never uses the driver it releases,
                // it never meets a port that is still being started, and no port starts after it.
                lock( USBPorts )
                {
                    // Checked again inside the lock because StopListening may have run while this
                    // thread waited, and after it slUSBExpress is null.
                    if( this._stopListening ) break;
                    int eRetStatus = slUSBExpress.SI_GetNumDevices( ref NumUSBDevices );
                    // Both SI_SUCCESS and SI_DEVICE_NOT_FOUND are accepted as a usable device count.
                    // Any other status leaves the current ports untouched until the next poll.
                    if( eRetStatus == SLUSBXpress.SI_SUCCESS || eRetStatus == SLUSBXpress.SI_DEVICE_NOT_FOUND )
                    {
                        if( NumUSBDevices != PreviousDevicesDetected )
                            SetupPorts( NumUSBDevices );
                    }
                }
                Thread.Sleep( 20 );             // in small chunks to be responsive
            }
        }

        /// <summary>
        /// Runs with the USBPorts lock held. Stops and discards every port, then creates one per
        /// index from 0 to count-1, each starting its own thread with the ESC protocol. For
        /// example, going from 2 to 3 devices stops both ports and starts three, and a count of 0
        /// only closes them.
        /// </summary>
        private void SetupPorts( int NumUSBDevices )
        {
            DisplayStatus( String.Format( "USB Scales changed from {0} to {1} on Thread:{2}", PreviousDevicesDetected, NumUSBDevices, Thread.CurrentThread.ManagedThreadId ) );
            CloseDownPorts();
            PreviousDevicesDetected = NumUSBDevices;

            if( slUSBExpress == null )
                slUSBExpress = new SLUSBXpress();
            // The timeouts are set on the shared driver wrapper before any new port opens.
            slUSBExpress.SI_SetTimeouts( 1000, 1000 );
            for( int i = 0; i < NumUSBDevices; i++ )
            {
                ScaleOnUSBPort scalePort = new ScaleOnUSBPort( i, this.defaultProtocol );
                scalePort.SendCommand( ScaleCommands.SetTime );

                // Relaying makes this object the sender of both events. Readings are filtered
                // twice, once by the port and again here, so the same reading arriving from two
                // scales in turn is raised once.
                scalePort.StatusChanged += new StatusChangedHandler( scalePort_StatusChanged );
                scalePort.ReadingChanged += new ReadingChangedHandler( scalePort_ReadingChanged );
                this.USBPorts.Add( scalePort );
                scalePort.Listen();
            }
        }

        void scalePort_StatusChanged( object sender, ScaleStatusArgs e )
        {
            NotifyStatusChanged( e );
        }

        void scalePort_ReadingChanged( object sender, ReadingChangedArgs e )
        {
            NotifyReading( e.Reading );
        }

        /// <summary>
        /// Each port's StopListening may wait up to 200 ms on its thread, so closing n ports can
        /// take about n × 200 ms while the caller holds the lock.
        /// </summary>
        private void CloseDownPorts()
        {
            DisplayStatus(String.Format( "CloseDown {0} Ports on Thread:{1}",this.USBPorts.Count, Thread.CurrentThread.ManagedThreadId ));
            foreach(ScaleInput scaleInput in this.USBPorts)
            {
                scaleInput.StopListening();
            }
            this.USBPorts.Clear();
        }

        /// <summary>
        /// Can be called from any thread. Once it returns, the ports are stopped, the driver
        /// wrapper is released, and Listen leaves at its next check.
        /// </summary>
        public override void StopListening()
        {
            lock( USBPorts )
            {
                _stopListening = true;
                CloseDownPorts();
                if( slUSBExpress != null )
                {
                    slUSBExpress.Dispose();
                    slUSBExpress = null;
                }
            }
        }

        /// <summary>
        /// Current ports, indexed by USB device number. It is also the lock object shared by Listen
        /// and StopListening.
        /// </summary>
        List<ScaleOnUSBPort> USBPorts = new List<ScaleOnUSBPort>();
        /// <summary>
        /// Protocol each new ScaleOnUSBPort starts with.
        /// </summary>
        ScaleProtocolType defaultProtocol = ScaleProtocolType.EscProtocol;

        internal override void OutputToScale( List<byte> commandBytes )
        {
        }
    }
}
