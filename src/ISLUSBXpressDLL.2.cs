using System;
using System.Text;

namespace TalveTro
{
    #region DLL Imports
    /// <summary>
    /// The int returns are status codes from the USB driver, and results come back through the ref
    /// parameters.
    /// </summary>
    internal interface ISLUSBXpressDLL :IDisposable
    {
        int GetNumDevices(ref int lpdwNumDevices);
        int GetProductString(int dwDeviceNum, StringBuilder lpvDeviceString, int dwFlags);
        int Open(int dwDevice, ref UInt32 cyHandle);
        int Close(UInt32 cyHandle);
        /// <summary>
        /// The buffer is passed by ref to its first byte, so the caller must supply an array at
        /// least dwBytesToRead long.
        /// </summary>
        int Read(UInt32 cyHandle, ref byte lpBuffer, int dwBytesToRead, 
            ref int lpdwBytesReturned, Int32 lpOverlapped);
        int Write(UInt32 cyHandle, ref byte lpBuffer, int dwBytesToWrite,
            ref int lpdwBytesWritten, Int32 lpOverlapped);
        int SetTimeouts(int dwReadTimeout, int dwWriteTimeout);
        int GetTimeouts(ref int dwReadTimeout, ref int dwWriteTimeout);
        int CheckRXQueue(UInt32 cyHandle, ref UInt32 lpdwNumBytesInQueue, ref UInt32 lpdwQueueStatus);
        int SetBaudRate(UInt32 cyHandle, int dwBaudRate);
    }
    #endregion
}
