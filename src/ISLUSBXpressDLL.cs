/*
 * Defines the contract shared by the 32-bit and 64-bit native wrappers and the no-device stub.
 * Each method returns an integer status code and hands results back through ref parameters.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TalveTro
{
    /// <summary>
    /// Interface that allows switchable test DLL
    /// </summary>
    [ComVisible(false)]
    interface ISLUSBXpressDLL:IDisposable
    {
        int GetNumDevices(ref int lpdwNumDevices);
        int GetProductString(int dwDeviceNum, StringBuilder lpvDeviceString, int dwFlags);
        int Open(int dwDevice, ref IntPtr cyHandle);
        int Close(IntPtr cyHandle);
        /// <summary>
        /// lpBuffer is a ref to the first byte of the caller's array, so the array must hold
        /// dwBytesToRead bytes from that element onward.
        /// </summary>
        int Read(IntPtr cyHandle, ref byte lpBuffer, int dwBytesToRead, ref int lpdwBytesReturned, int lpOverlapped);
        int Write(IntPtr cyHandle, ref byte lpBuffer, int dwBytesToWrite, ref int lpdwBytesWritten, int lpOverlapped);
        int SetTimeouts(int dwReadTimeout, int dwWriteTimeout);
        int GetTimeouts(ref int dwReadTimeout, ref int dwWriteTimeout);
        int CheckRXQueue(IntPtr cyHandle, ref uint lpdwNumBytesInQueue, ref uint lpdwQueueStatus);
        int SetBaudRate(IntPtr cyHandle, int dwBaudRate);
    }
}
