/*
 * Works the same way as the 32-bit wrapper but is bound to SiUSBXp64.dll; the two classes differ
 * only in the library name. Because of that, the bitness of the process decides which of the two
 * can load. Each method passes its arguments and the native status code straight through, and the
 * DLL is loaded on the first call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TalveTro
{
    /// <summary>
    /// SLU USBXpress C++ Library wrapper for 64 bit program
    /// This library DLL needs to be distributed with the USB scales installer
    /// </summary>
    [ComVisible(false)]
    class SLUSBXpress64DLL : ISLUSBXpressDLL, IDisposable
    {
        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_GetNumDevices(ref int lpdwNumDevices);

        /// <summary>
        /// By default a StringBuilder is marshaled as an ANSI buffer sized by its capacity, so
        /// reserve that capacity before calling.
        /// </summary>
        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_GetProductString(Int32 dwDeviceNum, StringBuilder lpvDeviceString, Int32 dwFlags);

        /// <summary>
        /// In a 64-bit process IntPtr is eight bytes, so the full native handle fits and can be
        /// passed back unchanged to the later calls.
        /// </summary>
        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_Open(Int32 dwDevice, ref IntPtr cyHandle);

        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_Close(IntPtr cyHandle);

        /// <summary>
        /// The buffer argument is the address of one array element. The native read writes into the
        /// array starting there, so the array needs dwBytesToRead bytes from that point, and
        /// lpdwBytesReturned reports the count.
        /// </summary>
        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_Read(IntPtr cyHandle, ref byte lpBuffer, Int32 dwBytesToRead, ref Int32 lpdwBytesReturned, Int32 lpOverlapped);

        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_Write(IntPtr cyHandle, ref byte lpBuffer, Int32 dwBytesToWrite, ref Int32 lpdwBytesWritten, Int32 lpOverlapped);

        /// <summary>
        /// Neither timeout function takes a device handle, unlike reads and writes.
        /// </summary>
        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_SetTimeouts(Int32 dwReadTimeout, Int32 dwWriteTimeout);

        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_GetTimeouts(ref Int32 dwReadTimeout, ref Int32 dwWriteTimeout);

        /// <summary>
        /// Both counts come back through the ref parameters; the return value is only the status
        /// code.
        /// </summary>
        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_CheckRXQueue(IntPtr cyHandle, ref UInt32 lpdwNumBytesInQueue, ref UInt32 lpdwQueueStatus);

        [DllImport("SiUSBXp64.dll")]
        private static extern int SI_SetBaudRate(IntPtr cyHandle, Int32 dwBaudRate);

        ~SLUSBXpress64DLL()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Nothing native is released here because no handle is stored, so the caller must Close
        /// any handle it opened. Suppressing finalization just skips a finalizer that would do
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            GC.SuppressFinalize(this);
        }

        #region Interface ISLUSBXpressDLL

        public int GetNumDevices(ref int lpdwNumDevices)
        {
            return SI_GetNumDevices(ref lpdwNumDevices);
        }

        public int GetProductString(int dwDeviceNum, StringBuilder lpvDeviceString, int dwFlags)
        {
            return SI_GetProductString(dwDeviceNum, lpvDeviceString, dwFlags);
        }

        public int Open(int dwDevice, ref IntPtr cyHandle)
        {
            return SI_Open(dwDevice, ref cyHandle);
        }

        public int Close(IntPtr cyHandle)
        {
            return SI_Close(cyHandle);
        }

        public int Read(IntPtr cyHandle, ref byte lpBuffer, int dwBytesToRead, ref Int32 lpdwBytesReturned, int lpOverlapped)
        {
            return SI_Read(cyHandle, ref lpBuffer, dwBytesToRead, ref  lpdwBytesReturned, lpOverlapped);
        }

        public int Write(IntPtr cyHandle, ref byte lpBuffer, int dwBytesToWrite, ref Int32 lpdwBytesWritten, int lpOverlapped)
        {
            return SI_Write(cyHandle, ref lpBuffer, dwBytesToWrite, ref lpdwBytesWritten, lpOverlapped);
        }

        public int SetTimeouts(int dwReadTimeout, int dwWriteTimeout)
        {
            return SI_SetTimeouts(dwReadTimeout, dwWriteTimeout);
        }

        public int GetTimeouts(ref int dwReadTimeout, ref int dwWriteTimeout)
        {
            return SI_GetTimeouts(ref  dwReadTimeout, ref dwWriteTimeout);
        }

        public int CheckRXQueue(IntPtr cyHandle, ref uint lpdwNumBytesInQueue, ref uint lpdwQueueStatus)
        {
            return SI_CheckRXQueue(cyHandle, ref lpdwNumBytesInQueue, ref lpdwQueueStatus);
        }

        public int SetBaudRate(IntPtr cyHandle, int dwBaudRate)
        {
            return SI_SetBaudRate(cyHandle, dwBaudRate);
        }

        #endregion

    }
}
