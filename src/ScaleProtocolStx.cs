using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace TalveTro
{
    /*  Scale Data Protocol

        Description:
            Message Format: Start character + flag bytes + weight data bytes + 0x0D<CR>

        -------------------------------------------------
        Start character:

        Format: 1 byte
        Value: 0x02<Start Text> for ETX/STX communications protocol
        -------------------------------------------------
        Flags: 3 bytes

        Data Byte
        R0    R1     R2 
        -------------------------------------------------
    */

    internal class ScaleProtocolStx : iScaleProtocol
    {
        #region Constants
        internal const byte BYTE_STX_NEW_READING = 2;
        internal const byte BYTE_STX_END_READING = 13;

        // Num bit mask for that reading
        internal const int NUM_BITMASK_BYTES = 3;

        // bit mask for the first byte of the response
        internal const byte BYTE_STX_FIRST_BITMASK = 0x80; //1000 0000

        // READING_UNITS are returned in the first header byte
        internal const byte READING_UNIT_LBS = 1;
        internal const byte READING_UNIT_KGS = 2;

        // READING_NEGATIVE is checked in the first header byte
        internal const byte READING_NEGATIVE = 0x30;

        internal const byte READING_ERROR = 0x40;

        // ERRORS are returned with the uppermost four header values
        internal const byte READING_ERROR_MINUS_WEIGHT_UNDER_0 = 0x70;
        internal const byte READING_ERROR_ZERO_COUNTS_TOO_LOW = 0x60;
        internal const byte READING_ERROR_OVERLOAD = 0x50;
        internal const byte READING_ERROR_BATTERY_LOW = 0x40;

        // bit mask for the second byte of response
        internal const byte BYTE_STX_SECOND_BITMASK = 0xD7; // 1101 0111
        internal const byte BYTE_STX_THIRD_BITMASK = 0xE4; // 1110 0100
        
        const int SUSPECT_LENGTH = 21;
        #endregion

        #region interface variables/constants
        public event ReadingChangedHandler ReadingChanged;
        public event StatusChangedHandler StatusChanged;
        public event ProtocolSuspectHandler SuspectByteStream;
        internal const int DEFAULT_BAUD_RATE = 2400;

        #endregion

        /// <summary>
        /// Scans for complete STX readings (STX, 3 flag bytes, ASCII weight, CR) and raises
        /// ReadingChanged for each. Returns the index of the last terminator, or 0 if none was
        /// found.
        /// </summary>
        public int ScanForReadingEnd(List<byte> rawBytesList)
        {
            int end = 0;
            int start = 0;
            int cntr;
            int tmpPos = 0;
            bool byteFound = false;

            do
            {
                byteFound = false;
                bool foundSTXPrevious = false;
                for (cntr = start; cntr < rawBytesList.Count; cntr++)
                {
                    switch (rawBytesList[cntr])
                    {
                        case BYTE_STX_NEW_READING:
                            // skip first one then stop on next one
                            if (foundSTXPrevious)
                            {
                                // A second STX before any CR ends the reading at that STX, which
                                // is excluded from the range, as a CR is.
                                end = cntr;  // stop before new reading
                                tmpPos = cntr;
                            }
                            else
                            {
                                foundSTXPrevious = true;
                                // The range starts after the STX, so BytesToScaleReading sees the
                                // flag bytes first.
                                start = cntr+1;
                            }
                            break;
                        case BYTE_STX_END_READING:
                            // A CR before any STX ends the tail of a reading that began before the
                            // buffer, and is passed over.
                            if (!foundSTXPrevious) break;
                            // The CR at end is excluded from the range, and the next pass resumes
                            // after it.
                            end = cntr;
                            tmpPos = cntr + 1;
                            break;
                    }

                    // A reading is parsed only when end lies past start; a stale end from an
                    // earlier reading does not match again.
                    if (end > start)
                    {
                        byteFound = true;
                        try
                        {
                            ScaleReading sr = BytesToScaleReading(rawBytesList.GetRange(start, end - start).ToArray());
                            NotifyReading(sr);
                        }
                        catch (ScaleException seEx)
                        {
                            HandleException(seEx);
                        }
                        start = tmpPos;
                        break;
                    }
                }
            } while (byteFound);

            // A buffer longer than SUSPECT_LENGTH bytes with no terminator is reported as a
            // suspect stream.
            if (end == 0 && rawBytesList.Count > SUSPECT_LENGTH)
            {
                NotifySuspectByteStream(
                    string.Format("No STX reading end found after {0} bytes", rawBytesList.Count),
                    rawBytesList.ToArray());
            }
            return end;
        }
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

        public ScaleReading BytesToScaleReading(byte[] rawInput)
        {
            // Error codes are checked from most to fewest bits, because 0x70 also matches the
            // 0x60, 0x50 and 0x40 masks. Any byte with 0x40 set that matches none of the others
            // falls through to LowBattery.
            if ( (rawInput[0] & READING_ERROR) == READING_ERROR)
            {
                if ((rawInput[0] & READING_ERROR_MINUS_WEIGHT_UNDER_0) == READING_ERROR_MINUS_WEIGHT_UNDER_0)
                    return new ScaleReading(ScaleErrors.MinusWeightUnder0);
                if ((rawInput[0] & READING_ERROR_OVERLOAD) == READING_ERROR_OVERLOAD)
                    return new ScaleReading(ScaleErrors.Overload);
                if ((rawInput[0] & READING_ERROR_ZERO_COUNTS_TOO_LOW) == READING_ERROR_ZERO_COUNTS_TOO_LOW)
                    return new ScaleReading(ScaleErrors.ZeroCountsTooLow);
                if ((rawInput[0] & READING_ERROR) == READING_ERROR)
                    return new ScaleReading(ScaleErrors.LowBattery);
            }

            ScaleUnits units = ScaleUnits.Imperial;
            // Bit 0x02 selects kilograms; otherwise the weight is taken as pounds.
            if ((rawInput[0] & READING_UNIT_KGS) == READING_UNIT_KGS)
            {
                units = ScaleUnits.Metric;
            }
            // start output/weight recieved after first 3 bytes / header and end at length of input
            if (rawInput.Length < NUM_BITMASK_BYTES)
                throw new ScaleException(string.Format("STX reading of {0} bytes has no room for its flags", rawInput.Length));
            string val = Encoding.ASCII.GetString(rawInput, NUM_BITMASK_BYTES, rawInput.Length - NUM_BITMASK_BYTES);
            float f = 0;
            // If the text cannot be parsed, the weight is 0, and a 0 weight has WeightUnit
            // NoWeight. The scale sends a decimal point, whatever the current culture.
            Single.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out f);
                        
            // Both bits of 0x30 must be set for the value to be negated; one bit alone leaves it
            // positive.
            if ((rawInput[0] & READING_NEGATIVE) == READING_NEGATIVE)
            {
                f = -f;
            }

            return new ScaleReading(f, units);
        }

        public ScaleProtocolType ProtocolType() {
            return ScaleProtocolType.StxProtocol;
        }
        public int DefaultBaudRate()
        {
            return DEFAULT_BAUD_RATE;
        }
        public Parity Parity()
        {
            return System.IO.Ports.Parity.None;
        }
        public StopBits StopBits()
        {
            return System.IO.Ports.StopBits.Two;
        }
        public List<byte> ScaleCommand(ScaleCommands command) {
            return null;
        }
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
