using System;
using System.Text;

namespace TalveTro
{
    /// <summary>
    /// Return codes of the ISLUSBXpressDLL implementations, the same values as the SI_ constants.
    /// </summary>
    internal enum SIUSBXP_RETURN
    {
        SI_SUCCESS = SLUSBXpress.SI_SUCCESS
    }

    /// <summary>
    /// Wraps the USBXpress native library, choosing the 32- or 64-bit binding once at construction
    /// so callers never depend on process bitness.
    /// </summary>
    internal class SLUSBXpress : IDisposable
    {
        //
        // Constants
        //
        public const int SI_SUCCESS = 0;
        /// <summary>
        /// Status codes returned by every SI_ method. SI_SUCCESS is zero and SI_DEVICE_NOT_FOUND is
        /// 0xFF, so the codes are not a contiguous range.
        /// </summary>
        public const int SI_DEVICE_NOT_FOUND = 0xFF;
        public const int SI_INVALID_HANDLE = 0x01;
        public const int SI_READ_ERROR = 0x02;
        public const int SI_RX_QUEUE_NOT_READY = 0x03;
        public const int SI_WRITE_ERROR = 0x04;
        public const int SI_RESET_ERROR = 0x05;
        public const int SI_INVALID_PARAMETER = 0x06;
        public const int SI_INVALID_REQUEST_LENGTH = 0x07;
        public const int SI_DEVICE_IO_FAILED = 0x08;
        public const int SI_INVALID_BAUDRATE = 0x09;
        public const int SI_FUNCTION_NOT_SUPPORTED = 0x0A;
        public const int SI_GLOBAL_DATA_ERROR = 0x0B;
        public const int SI_SYSTEM_ERROR_CODE = 0x0C;
        public const int SI_READ_TIMED_OUT = 0x0D;
        public const int SI_WRITE_TIMED_OUT = 0x0E;
        public const int SI_IO_PENDING = 0x0F;

        public const int SI_RETURN_SERIAL_NUMBER = 0x00;
        public const int SI_RETURN_DESCRIPTION = 0x01;
        public const int SI_RETURN_LINK_NAME = 0x02;
        public const int SI_RETURN_VID = 0x03;
        public const int SI_RETURN_PID = 0x04;

        public const int SI_RX_NO_OVERRUN = 0x00;
        /// <summary>
        /// SI_RX_EMPTY shares the value 0 with SI_RX_NO_OVERRUN, so a queue status of 0 means both
        /// at once; test the overrun and ready bits individually.
        /// </summary>
        public const int    SI_RX_EMPTY   = 0x00;
        public const int SI_RX_OVERRUN = 0x01;
        public const int    SI_RX_READY = 0x02;

        public const int SI_MAX_DEVICE_STRLEN = 256;
        public const int SI_MAX_READ_SIZE = 4 * 1024;
        public const int SI_MAX_WRITE_SIZE = 4 * 1024;

        public const int SI_HELD_INACTIVE = 0x00;
        public const int SI_HELD_ACTIVE = 0x01;
        public const int SI_FIRMWARE_CONTROLLED = 0x02;
        /// <summary>
        /// SI_RECEIVE_FLOW_CONTROL equals SI_FIRMWARE_CONTROLLED (0x02), so these flags cannot be
        /// told apart by value.
        /// </summary>
        public const int SI_RECEIVE_FLOW_CONTROL = 0x02;
        public const int SI_TRANSMIT_ACTIVE_SIGNAL = 0x03;

        public const int SI_STATUS_INPUT = 0x00;
        public const int SI_HANDSHAKE_LINE = 0x01;
        /// <summary>
        /// SI_GPIO_0 equals SI_HANDSHAKE_LINE (0x01). The GPIO values are single bits and can be
        /// ORed into a mask, e.g. GPIO_0|GPIO_2 = 0x05.
        /// </summary>
        public const int SI_GPIO_0 = 0x01;
        public const int SI_GPIO_1 = 0x02;
        public const int SI_GPIO_2 = 0x04;
        public const int SI_GPIO_3 = 0x08;

        public const int SI_CP2101_VERSION = 0x01;
        public const int SI_CP2102_VERSION = 0x02;
        public const int SI_CP2103_VERSION = 0x03;

        //
        // Members
        //
        private ISLUSBXpressDLL USBXpressDLL;


        // Constructor
        public SLUSBXpress()
        {
#if DLL_SWITCH
            USBXpressDLL = new CBTestNoDLLRef();
#else
            // A pointer is 8 bytes in a 64-bit process. Loading the binding for the other bitness
            // would fail when the native library is loaded.
            if (Is64Bit())
                USBXpressDLL = new SLUSBXpress64DLL();
            else
                USBXpressDLL = new SLUSBXpress32DLL();
#endif
        }


        // IDispose
        public void Dispose()
        {
            USBXpressDLL.Dispose();
            // The binding is cleared after disposal, so any later SI_ call throws
            // NullReferenceException, and calling Dispose a second time throws as well.
            USBXpressDLL = null;
        }


        private bool Is64Bit()
        {
            return IntPtr.Size > 4;
        }

        //
        // Public Methods
        //

        public int SI_GetNumDevices(ref Int32 lpdwNumDevices)
        {
            return USBXpressDLL.GetNumDevices(ref lpdwNumDevices);
        }

        public int SI_GetProductString(int dwDeviceNum, StringBuilder lpvDeviceString, int dwFlags)
        {
            return USBXpressDLL.GetProductString(dwDeviceNum, lpvDeviceString, dwFlags);
        }

        public int SI_Open(int dwDevice, ref IntPtr cyHandle)
        {
            return USBXpressDLL.Open(dwDevice, ref cyHandle);
        }

        public int SI_Close(IntPtr cyHandle)
        {
            return USBXpressDLL.Close(cyHandle);
        }

        /// <summary>
        /// lpBuffer is the first byte of the caller's array, passed by reference so the native side
        /// writes into it in place. dwBytesToRead must not exceed the space that follows that byte,
        /// and at most SI_MAX_READ_SIZE.
        /// </summary>
        public int SI_Read(IntPtr cyHandle, ref byte lpBuffer, int dwBytesToRead, ref int lpdwBytesReturned, int lpOverlapped)
        {
            return USBXpressDLL.Read(cyHandle, 
                                     ref lpBuffer, 
                                     dwBytesToRead,
                                     ref lpdwBytesReturned,
                                     lpOverlapped);
        }

        /// <summary>
        /// As with SI_Read, dwBytesToWrite counts bytes starting from lpBuffer and is limited to
        /// SI_MAX_WRITE_SIZE.
        /// </summary>
        public int SI_Write(IntPtr cyHandle, ref byte lpBuffer, int dwBytesToWrite, ref int lpdwBytesWritten, int lpOverlapped)
        {
            return USBXpressDLL.Write(cyHandle,
                                      ref lpBuffer,
                                      dwBytesToWrite,
                                      ref lpdwBytesWritten,
                                      lpOverlapped);
        }

        /// <summary>
        /// The timeouts take no handle, so they apply to the library as a whole rather than to one
        /// open device.
        /// </summary>
        public int SI_SetTimeouts(int dwReadTimeout, int dwWriteTimeout)
        {
            return USBXpressDLL.SetTimeouts(dwReadTimeout, dwWriteTimeout);
        }

        public int SI_GetTimeouts(ref int dwReadTimeout, ref int dwWriteTimeout)
        {
            return USBXpressDLL.GetTimeouts(ref dwReadTimeout, ref dwWriteTimeout);
        }

        public int SI_CheckRXQueue(IntPtr cyHandle, ref UInt32 lpdwNumBytesInQueue, ref UInt32 lpdwQueueStatus)
        {
            return USBXpressDLL.CheckRXQueue(cyHandle, ref lpdwNumBytesInQueue, ref lpdwQueueStatus);
        }

        public int SI_SetBaudRate(IntPtr cyHandle, Int32 dwBaudRate)
        {
            return USBXpressDLL.SetBaudRate(cyHandle, dwBaudRate);
        }

        public static bool USBIsOK(int USBStatus)
        {
            return USBStatus == SLUSBXpress.SI_SUCCESS;
        }

        public static string USBStatusToString(int USBStatus)
        {
            switch (USBStatus)
            {
                case SLUSBXpress.SI_SUCCESS:
                    return String.Format("Sucess ({0})", USBStatus);
                case SLUSBXpress.SI_DEVICE_NOT_FOUND:
                    return String.Format("No Devices Found ({0})", USBStatus);
                case SLUSBXpress.SI_READ_TIMED_OUT:
                    return String.Format("Read Timed Out ({0})", USBStatus);
                case SLUSBXpress.SI_IO_PENDING:
                    return String.Format("IO Panding ({0})", USBStatus);
                default:
                    // Any code without its own case, e.g. SI_WRITE_ERROR (0x04), is reported as
                    // Unknown, with the number kept so it can still be identified.
                    return String.Format("Unknown ({0})", USBStatus);
            }
        }
    }
}
