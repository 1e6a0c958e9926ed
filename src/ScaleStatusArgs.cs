using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace TalveTro
{
    /// <summary>
    /// This argument is given to the ScaleStatus handler when the scale changes from
    /// one state to another.  See the ScaleStatus property for more information on
    /// setting event handlers for the StatusMessage event.
    /// </summary>
    [ComVisible(false)]
    public class ScaleStatusArgs : EventArgs
    {
        string _message;
        Exception _ExceptionThrown;

        /// <summary>
        /// Each constructor fills one field only, so exactly one of Message or ExceptionThrown is
        /// set and the other is null.
        /// </summary>
        public ScaleStatusArgs(string Message)
        {
            _message = Message;
        }

        public ScaleStatusArgs(Exception ExceptionThrown)
        {
            _ExceptionThrown = ExceptionThrown;
        }

        /// <summary>
        /// When the scales status changes, this message will identify the change is
        /// some human readable format.
        /// </summary>
        public string Message { get { return _message; } }

        /// <summary>
        /// Exceptions thrown by the underlying scale driver will be listed in this property.
        /// </summary>
        public Exception ExceptionThrown { get { return _ExceptionThrown; } }
    }

    /// <summary>
    /// Carries a note about a suspect protocol exchange together with the raw bytes that prompted
    /// it.
    /// </summary>
    internal class ProtocolSuspectArgs:EventArgs
    {
        string _message;
        byte[] _byteStream;
        public ProtocolSuspectArgs(string message, byte[] byteStream)
        {
            _message = message;
            // The array is kept as given, so changes made to it later by the caller show through
            // ByteStream.
            _byteStream = byteStream;
        }

        public string Message { get { return _message; } }
        public byte[] ByteStream { get { return _byteStream; } }
    }
}
