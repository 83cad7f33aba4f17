using System.Windows.Forms;

namespace USBHid
{
    //  track serial numbers structure
    public class TrackSerialNumbers
    {
        /// <summary>
        /// The strings start as "" rather than null after Clear.
        /// </summary>
        public string serialNum;
        public string manufacturer;
        public string product;
        public string devicePath;
        public HidStatus deviceStatus;

        public TrackSerialNumbers()
        {
            Clear();
        }

        public void Clear()
        {
            serialNum = "";
            manufacturer = "";
            product = "";
            devicePath = "";
            // A cleared entry counts as absent until enumeration sets another status.
            deviceStatus = HidStatus.HID_DEVICE_NOT_FOUND;
        }

        //  HID library error codes
        public enum HidStatus
        {
            //  HidStatus!!  No error
            HID_DEVICE_SUCCESS = 0x00,
            //  device could not be found
            HID_DEVICE_NOT_FOUND = 0x01,
            //  device not opened
            HID_DEVICE_NOT_OPENED = 0x02,
            //  device already opened
            HID_DEVICE_ALREADY_OPENED = 0x03,
            //  time elasped during read / write
            HID_DEVICE_TRANSFER_TIMEOUT = 0x04,
            //  transfer from / to the device failed
            HID_DEVICE_TRANSFER_FAILED = 0x05,
            //  device handle error, could not open
            HID_DEVICE_HANDLE_ERROR = 0x06,
            //  received more bytes then requested / device buffer enough for one BULK USB transfer
            HID_DEVICE_BUFFER_OVERFLOW = 0x07,
            //  failed WaitForSingleObject read /write
            HID_DEVICE_USER_INTERRUPT = 0x08,
            //  unspecified HIDStatus error code
            HID_DEVICE_UNKNOWN_ERROR = 0xFF
        }
    }
}
