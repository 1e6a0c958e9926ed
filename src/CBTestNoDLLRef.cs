/*
 * Stands in for the USBXpress wrapper without loading any native DLL. It reports zero attached
 * devices and returns SI_SUCCESS from every call, so code that enumerates devices finds none and
 * never gets a handle to read from.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TalveTro
{
    /// <summary>
    /// A Test DLL_SWITCH compiler constant stub that returns no scales present on query
    /// </summary>
    [ComVisible(false)]
    public class CBTestNoDLLRef : ISLUSBXpressDLL, IDisposable
    {
        public CBTestNoDLLRef()
        { }

        ~CBTestNoDLLRef()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Both Dispose and the finalizer call this. With nothing native to release, it only
        /// suppresses finalization.
        /// </summary>
        private void Dispose(bool disposing)
        {
            GC.SuppressFinalize(this);
        }

        #region Interface ISLUSBXpressDLL

        public int GetNumDevices(ref int lpdwNumDevices)
        {
            // Reporting zero devices is the whole behaviour of this stub. A caller looping from 0
            // to the count does no Open or Read at all.
            lpdwNumDevices = 0;
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        public int GetProductString(int dwDeviceNum, StringBuilder lpvDeviceString, int dwFlags)
        {
            // The builder is left unchanged, so the caller gets back whatever text it already
            // held.
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        public int Open(int dwDevice, ref IntPtr cyHandle)
        {
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        public int Close(IntPtr cyHandle)
        {
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        public int Read(IntPtr cyHandle, ref byte lpBuffer, int dwBytesToRead, ref int lpdwBytesReturned, int lpOverlapped)
        {
            // The byte count is forced to zero and the buffer is not touched, so a caller sees an
            // empty read.
            lpdwBytesReturned = 0;
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        public int Write(IntPtr cyHandle, ref byte lpBuffer, int dwBytesToWrite, ref int lpdwBytesWritten, int lpOverlapped)
        {
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        public int SetTimeouts(int dwReadTimeout, int dwWriteTimeout)
        {
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        public int GetTimeouts(ref int dwReadTimeout, ref int dwWriteTimeout)
        {
            // These are fixed placeholder values. SetTimeouts stores nothing, so they never
            // change.
            dwReadTimeout = 10;
            dwWriteTimeout = 10;
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        public int CheckRXQueue(IntPtr cyHandle, ref uint lpdwNumBytesInQueue, ref uint lpdwQueueStatus)
        {
            lpdwNumBytesInQueue = 0;
            lpdwQueueStatus = 0;
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        public int SetBaudRate(IntPtr cyHandle, Int32 dwBaudRate)
        {
            return (int)SIUSBXP_RETURN.SI_SUCCESS;
        }

        #endregion

    }
}
