/*
 * Checks for a hardware access key by sending it a block of bytes and taking back the bytes it
 * returns. It tries the native eTokenLibrary call first, and then, if that fails or is skipped, a
 * USB HID device. CryptAutorizationData is the public entry: it serialises callers on a private
 * lock, copies the buffer into unmanaged memory for the native call and falls back to
 * CryptAutorizationDataUsb. On success the returned bytes overwrite buf in place. Outcomes are
 * reported only through the optional message delegates, and the HID object's log lines are
 * forwarded through OnAddLog.
 */
using System;
using USBHid;

namespace CommonNamespace
{
    class Autorization
    {
        /// <summary>
        /// Each callback may stay null; every call site checks first, so a message for a null
        /// callback is simply dropped.
        /// </summary>
        public OnErrorMessage callOnErrorMessage = null;
        public OnWarningMessage callOnWarningMessage = null;
        public OnAddLogDelegate callOnAddLog = null;

        //---------------------------------------------------------------------------------------------------------------//
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetDllDirectory(string lpPathName);
        /// <summary>
        /// The native call gets the reader name, a pointer to the unmanaged copy of the data, its
        /// length and an error string by reference; a return value above zero is taken as success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("eTokenLibrary.dll")]
        static extern UInt32 AuthorizationRequest(string readerName, IntPtr pData, Byte KeyLength, ref string pAuthorizationLastError);

        /// <summary>
        /// One HIDDevice is kept for the object's lifetime and HID_Init is called on it at the
        /// start of each USB attempt.
        /// </summary>
        private HIDDevice hid = new HIDDevice();

        /// <summary>
        /// Held for a whole exchange so that concurrent calls cannot interleave on the native
        /// library, the HID device or the callbacks.
        /// </summary>
        private object sync = new object();

        //---------------------------------------------------------------------------------------------------------------//

        public Autorization()
        {
            hid.callOnAddLog = OnAddLog;
        }

        /// <summary>
        /// buf must hold at least keylength bytes, since keylength bytes are copied in and out.
        /// With a shorter buf Marshal.Copy throws, and because that copy sits outside the inner
        /// catch, the exception leaves this method.
        /// </summary>
        public bool CryptAutorizationData(byte[] buf, byte keylength)
        {
            UInt32 uiret;
            bool ret = false;

            string strReaderName = "AKS ifdh 0";

            string strLastError = "error";
            IntPtr ptrErr = IntPtr.Zero;

            System.Threading.Monitor.Enter(sync);
            try
            {
                ptrErr = System.Runtime.InteropServices.Marshal.AllocHGlobal(keylength);
                System.Runtime.InteropServices.Marshal.Copy(buf, 0, ptrErr, keylength);

                try
                {
                    // IntPtr.Size is 4 only in a 32-bit process; in a 64-bit process the native
                    // step is skipped and the USB key is the only path.
                    if (IntPtr.Size == 4)   //Авторизация длля 32 - х битов
                    {
                        uiret = AuthorizationRequest(strReaderName, ptrErr, keylength, ref strLastError);
                        if (uiret > 0)
                        {
                            if (callOnWarningMessage != null)
                            {
                                callOnWarningMessage("Aladdin access key: found successfully!"); 
                            }
                            // The library works on the unmanaged buffer, so its result is copied
                            // back over buf only when the call reports success.
                            System.Runtime.InteropServices.Marshal.Copy(ptrErr, buf, 0, keylength);
                            ret = true;
                        }
                        else
                        {
                            if (callOnWarningMessage != null)
                            {
                                callOnWarningMessage("Aladdin access key: not found!");
                            }
                        }
                    }
                    // Reached when the native call returned zero or was skipped; ret then depends
                    // only on the USB exchange.
                    if (!ret)
                    {
                        if (CryptAutorizationDataUsb(buf, keylength))
                        {
                            ret = true;
                        }
                    }
                }
                catch (System.Exception err)
                {
                    // Exceptions from either path become an error message and a false result
                    // instead of propagating.
                    if (callOnErrorMessage != null)
                    {
                        callOnErrorMessage(err.Message);
                    }
                }
                // Freed on both the normal and the caught-exception path, before the lock is
                // released.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrErr);
            }
            finally
            {
                System.Threading.Monitor.Exit(sync);
            }
            return ret;
        }

        /// <summary>
        /// Looks for devices with the IDs 0x2047 and 0x0301 and the given strings, then opens the
        /// first serial number found. It writes keylength bytes of buf and reads the reply back
        /// into the same buf with a timeout argument of 1000. Returns true only when that read
        /// reports success.
        /// </summary>
        private bool CryptAutorizationDataUsb(byte[] buf, byte keylength)
        {
            int written = 0;
            // Starts as an error status so that an early return or an exception before the read
            // yields false.
            TrackSerialNumbers.HidStatus eret = TrackSerialNumbers.HidStatus.HID_DEVICE_UNKNOWN_ERROR;

            try
            {
                hid.HID_Init();
                if (hid.HID_GetSerNums(0x2047, 0x0301, "RAP", "Access key") <= 0)
                {
                    if (callOnWarningMessage != null)
                    {
                        callOnWarningMessage("Usb access key: not found!");
                    }
                    return false;
                }
                if (hid.HID_Open(0x2047, 0x0301, hid.m_SerialNumListAr.m_serialNumList[0]) != TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS)
                {
                    if (callOnErrorMessage != null)
                    {
                        callOnErrorMessage("Usb access key: fail to open USB connection!");
                    }
                    return false;
                }
                if (hid.HID_WriteFile(buf, keylength) != TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS)
                {
                    if (callOnErrorMessage != null)
                    {
                        callOnErrorMessage("Usb access key: fail to write data to USB connection!");
                    }
                    return false;
                }

                switch (eret = hid.HID_ReadFile(buf, keylength, ref written, 1000))
                {
                    case TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS:
                        if (callOnWarningMessage != null)
                        {
                            callOnWarningMessage("Usb access key: found successfully!");
                        }
                        break;
                    case TrackSerialNumbers.HidStatus.HID_DEVICE_USER_INTERRUPT:
                        if (callOnErrorMessage != null)
                        {
                            callOnErrorMessage("Usb access key: read interrupted!");
                        }
                        break;
                    case TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_TIMEOUT:
                        if (callOnErrorMessage != null)
                        {
                            callOnErrorMessage("Usb access key: read timeout!");
                        }
                        break;
                    default:
                        if (callOnErrorMessage != null)
                        {
                            callOnErrorMessage("Usb access key: read error!");
                        }
                        break;
                }

                hid.HID_Close();
            }
            catch (System.Exception err)
            {
                if (callOnErrorMessage != null)
                {
                    callOnErrorMessage(err.Message);
                }
            }

            // Interrupt, timeout and other read statuses were already reported above; here they
            // all collapse to false.
            if (eret != TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS)
            {
                return false;
            }
            return true;
        }

        private void OnAddLog(string str)
        {
            if (callOnAddLog != null)
            {
                callOnAddLog(str);
            }
        }

        public delegate void OnErrorMessage(string message);
        public delegate void OnWarningMessage(string message);
        public delegate void OnAddLogDelegate(string message);
    }
}
