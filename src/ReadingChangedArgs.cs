using System;
using System.Runtime.InteropServices;

namespace TalveTro
{
    /// <summary>
    /// Instances the ReadingChangedArgs class are the arguments passed to an event handler
    /// when the ReadingChanged event is raised.  This event will be raised when the scale
    /// emulator reads a new scale reading.
    /// </summary>
    [ComVisible(false)]
    public class ReadingChangedArgs : EventArgs
    {
        ScaleReading _sr;

        /// <summary>
        /// The reading is stored as given, and a null reading is passed on to handlers unchanged.
        /// </summary>
        public ReadingChangedArgs(ScaleReading sr)
        {
            _sr = sr;
        }

        /// <summary>
        /// The scale reading being presented to the ReadingChangedHandler delegate.
        /// </summary>
        public ScaleReading Reading { get { return _sr; } }
    }
}
