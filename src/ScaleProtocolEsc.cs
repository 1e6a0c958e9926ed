/*
 * Parses the ESC-delimited serial stream from a scale into ScaleReading objects and builds the one
 * command it can send to the scale. ScanForReadingEnd walks a byte buffer owned by the caller and
 * cuts out each complete reading. It hands each reading to BytesToScaleReading and raises
 * ReadingChanged for it through NotifyReading. A ScaleException from parsing goes out through
 * StatusChanged instead, and a long buffer with no reading end raises SuspectByteStream. The scan
 * removes no bytes from the list; it returns the index where the last reading found ended, or 0 if
 * none was found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO.Ports;

namespace TalveTro
{
    /*
         REMARKS ON THE ESC COMMUNICATION PROTOCOL

         The scale sends each reading as fields delimited by ESC (character 27).
         Each field starts with a letter naming it (Weight, Height, BMI, patient ID, units).

         ;typical data packet
         W013.45<ESC>H059.80<ESC>B23.2<ESC>Iple1<ESC>m<ESC>R0
    */

    internal class ScaleProtocolEsc : iScaleProtocol
    {
        #region Constants
        /// <summary>
        /// Field keys are single, case-sensitive characters, matched against the first character of
        /// each ESC-separated field; the units field is keyed by "N" and carries "m" or "c" as its
        /// value.
        /// </summary>
        internal const char ESC_CHAR = (char)27;
        internal const string ESC_NEW_READING = @"R";
        internal const string ESC_WEIGHT = @"W";
        internal const string ESC_HEIGHT = @"H";
        internal const string ESC_BMI = @"B";
        internal const string ESC_PATIENT_ID = @"I";
        internal const string ESC_UNITS = @"N";
        internal const string ESC_UNITS_METRIC = @"m";
        internal const string ESC_UNITS_IMPERIAL = @"c";

        /// <summary>
        /// Byte forms of ESC, "R" and "E" for the scan, which works on raw bytes before any text
        /// decoding.
        /// </summary>
        internal const byte BYTE_ESC_CHAR = 27;
        internal const byte BYTE_ESC_NEW_READING = 82; //'R'
        internal const byte BYTE_ESC_END_READING = 69; //'E'
        internal const string ESC_END_READING = @"E";
        internal const string ESC_CONTROL_MESSAGE = @"C";
        /// <summary>
        /// Composite format filled by ScaleCommand with the time as {0}, ESC as {1}, "C" as {2} and
        /// "E" as {3}. It gives ESC C ESC, then D and fourteen digits of month, day, four-digit
        /// year, 24-hour hour, minute and second, then ESC E.
        /// </summary>
        internal const string ESC_CONTROL_MESSAGE_DATEVALUE = @"{1}{2}{1}D{0:MMddyyyyHHmmss}{1}{3}";
        /// <summary>
        /// Buffer length above which a scan that found no reading end reports the bytes as suspect.
        /// </summary>
        const int SUSPECT_LENGTH = 150;
        #endregion

        #region interface variables/constants

        /// <summary>
        /// Handlers run synchronously on the thread that calls ScanForReadingEnd, once for each
        /// reading or parse error found.
        /// </summary>
        public event ReadingChangedHandler ReadingChanged;
        public event StatusChangedHandler StatusChanged;
        public event ProtocolSuspectHandler SuspectByteStream;

        internal const int DEFAULT_BAUD_RATE = 9600;

        #endregion
        /// <summary>
        /// Scans in passes. Each pass looks for one reading end, parses the bytes from the pass
        /// start through that end, and the next pass restarts after it; the scan stops when a pass
        /// finds nothing. A reading ends at ESC E, or at the ESC of the second ESC R in one pass,
        /// so back-to-back readings without an E still split. For ESC,R,ESC,W,1,ESC,E at 0..6, the
        /// ESC at 5 sets end to 6 and bytes 0..6 are parsed. The next pass starts at 7, finds
        /// nothing, and 6 is returned.
        /// </summary>
        public int ScanForReadingEnd(List<byte> rawBytesList)
        {
            // Keeps the last reading end across passes and is the return value; it can only move
            // past a start, so 0 means no end was found.
            int end = 0;
            int start = 0;
            int cntr;
            int tmpPos = 0;
            bool byteFound = false;

            do
            {
                byteFound = false;
                // Reset each pass, so the ESC R that ended the previous reading counts as the
                // first start seen in the next pass and doesn't end it again.
                bool foundNEWPrevious = false;
                // Stops one byte early because each ESC is checked together with the byte after
                // it; an ESC in the last position waits for more data.
                for (cntr = start; cntr < rawBytesList.Count - 1; cntr++)
                {
                    switch (rawBytesList[cntr])
                    {
                        case BYTE_ESC_CHAR:
                            switch (rawBytesList[cntr + 1])
                            {
                                case BYTE_ESC_END_READING:
                                    end = cntr + 1;  // end is at the 'E'
                                    tmpPos = end + 1;
                                    break;
                                case BYTE_ESC_NEW_READING:
                                    // skip first one then stop on next one
                                    if (foundNEWPrevious)
                                    {
                                        end = cntr;  // stop before new reading
                                        tmpPos = end;
                                    }
                                    else
                                    {
                                        foundNEWPrevious = true;
                                    }
                                    break;
                            }
                            break;
                    }

                    // An end left from an earlier pass is at or before the new start, so only an
                    // end found in this pass passes the check.
                    if (end > start)
                    {
                        byteFound = true;
                        try
                        {
                            // end - (start - 1) is the inclusive length from start through end: up
                            // to the E itself in the first case, up to the ESC before the next R
                            // in the second.
                            ScaleReading sr = BytesToScaleReading(rawBytesList.GetRange(start, end - (start - 1)).ToArray());
                            NotifyReading(sr);
                        }
                        catch (ScaleException seEx)
                        {
                            // Only ScaleException is caught. Anything else reaches the caller
                            // of the scan.
                            HandleException(seEx);
                        }
                        // After an E the next pass starts past it; after an ESC R it starts on
                        // that ESC, so the new reading keeps its start marker.
                        start = tmpPos; // start after 'E'
                        break;
                    }
                }
            } while (byteFound);

            // Only a scan that found no end at all reports, however long the buffer is.
            if (end == 0 && rawBytesList.Count > SUSPECT_LENGTH)
            {
                NotifySuspectByteStream(
                    string.Format("No ESC reading end found after {0} bytes", rawBytesList.Count), 
                    rawBytesList.ToArray());
            }
            return end;
        }

        /// <summary>
        /// Raises SuspectByteStream with a copy of the whole buffer; nothing happens without a
        /// subscriber.
        /// </summary>
        private void NotifySuspectByteStream(string message, byte[] byteStream)
        {
            if (this.SuspectByteStream != null)
            {
                ProtocolSuspectArgs sa = new ProtocolSuspectArgs(message, byteStream);
                this.SuspectByteStream(this, sa);
            }
        }

        public void NotifyReading(ScaleReading sr)
        {
            if (ReadingChanged != null)
            {
                ReadingChangedArgs sra = new ReadingChangedArgs(sr);
                ReadingChanged(this, sra);
            }
        }

        /// <summary>
        /// Decodes the bytes as ASCII and splits on ESC. Each non-empty field is a one-character
        /// key plus its value. Unmatched keys such as R or E are ignored, as are the empty fields
        /// that adjacent ESCs leave, and a repeated key keeps its last value. For example, the
        /// field W013.45 sets weight to 13.45.
        /// </summary>
        public ScaleReading BytesToScaleReading(byte[] rawInput)
        {
            string inData = Encoding.ASCII.GetString(rawInput);

            string[] datafields = inData.Split(ESC_CHAR);

            string patientID = null;
            float weight = 0;
            float height = 0;
            float bmi = 0;
            // Stays ScaleSupplied unless an N field appears. The ScaleReading constructor rejects
            // ScaleSupplied with a ScaleException, so a packet without a units field is reported
            // through StatusChanged, not as a reading.
            ScaleUnits units = ScaleUnits.ScaleSupplied;

            foreach (string s in datafields)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    string value = s.Substring(1);
                    switch (s.Substring(0, 1))
                    {
                        case ESC_WEIGHT:
                            // On failure TryParse sets the out value to 0, so a bad number reads
                            // the same as an absent one. The scale sends a decimal point, whatever
                            // the current culture.
                            float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out weight);
                            break;
                        case ESC_HEIGHT:
                            float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out height);
                            break;
                        case ESC_BMI:
                            float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out bmi);
                            break;
                        case ESC_PATIENT_ID:
                            // An empty or all-zero ID becomes null inside ScaleReading.
                            patientID = value;
                            break;
                        case ESC_UNITS:
                            units = ScaleUnitsFromString(value);
                            break;
                    }
                }
            }

            return new ScaleReading(patientID, weight, height, bmi, units);
        }

        /// <summary>
        /// Only SetTime produces bytes, taking the local clock at the moment of the call; any other
        /// command returns an empty list.
        /// </summary>
        public List<byte> ScaleCommand(ScaleCommands command)
        {
            List<byte> cmdBytes = new List<byte>();
            switch (command)
            {
                case ScaleCommands.SetTime:
                    cmdBytes.AddRange(Encoding.ASCII.GetBytes(string.Format(ESC_CONTROL_MESSAGE_DATEVALUE, DateTime.Now, ESC_CHAR, ESC_CONTROL_MESSAGE, ESC_END_READING)));
                    break;
            }

            return cmdBytes;
        }

        public ScaleProtocolType ProtocolType()
        {
            return ScaleProtocolType.EscProtocol;
        }

        /// <summary>
        /// Port settings for this protocol: 9600 baud, no parity and one stop bit.
        /// </summary>
        public int DefaultBaudRate()
        {
            return DEFAULT_BAUD_RATE;
        }

        public System.IO.Ports.Parity Parity()
        {
            return System.IO.Ports.Parity.None;
        }

        public StopBits StopBits()
        {
            return System.IO.Ports.StopBits.One;
        }

        private ScaleUnits ScaleUnitsFromString(string data)
        {
            switch (data)
            {
                case ESC_UNITS_METRIC:
                    return ScaleUnits.Metric;
                case ESC_UNITS_IMPERIAL:
                    return ScaleUnits.Imperial;
            }
            // Only "m" and "c" are accepted. Any other value, including empty, throws
            // ScaleException, which the scan reports and skips.
            throw new ScaleException(string.Format("Unknown value [{0}] for ScaleUnits", data));
        }

        /// <summary>
        /// Passes the exception to StatusChanged subscribers; with none, it is dropped.
        /// </summary>
        internal void HandleException(Exception ex)
        {

            if (StatusChanged != null)
            {
                ScaleStatusArgs ea = new ScaleStatusArgs(ex);
                StatusChanged(this, ea);
            }

        }
    }
}
