// Stand-in for the USB_HID1 library, which cannot be had: a generic USB HID transport for one
// device found by its vendor and product id, handed on to the HidSharp package. Only the members
// that ControlPro calls are here. Where no such device is attached it reports not connected.
using System;
using System.IO;
using System.Threading;
using HidSharp;

namespace USB_HID1
{
    public class USBHID
    {
        private readonly int vendorId;
        private readonly int productId;
        private HidDevice device;
        private HidStream stream;

        /// <summary>
        /// Takes the ids in the forms the callers pass, "vid_1234" and "pid_0006", hexadecimal.
        /// </summary>
        public USBHID(string vid, string pid)
        {
            vendorId = Convert.ToInt32(vid.Substring(vid.IndexOf('_') + 1), 16);
            productId = Convert.ToInt32(pid.Substring(pid.IndexOf('_') + 1), 16);
        }

        /// <summary>
        /// Looks the device up again and opens it; a stream opened before is closed first.
        /// </summary>
        public void detectDevice()
        {
            if (stream != null)
                stream.Dispose();
            stream = null;
            device = DeviceList.Local.GetHidDeviceOrNull(vendorId, productId);
            if (device != null && !device.TryOpen(out stream))
                stream = null;
        }

        public bool getConnectionState()
        {
            return stream != null;
        }

        /// <summary>
        /// Sends the payload as one output report: the report id 0 goes in front and the rest is
        /// padded to the device's report length.
        /// </summary>
        public bool writeData(byte[] data)
        {
            if (stream == null)
                return false;
            byte[] report = new byte[device.GetMaxOutputReportLength()];
            Array.Copy(data, 0, report, 1, Math.Min(data.Length, report.Length - 1));
            try
            {
                stream.Write(report);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Waits until the device sends a report.
        /// </summary>
        public byte[] readData(int length)
        {
            return readData(length, Timeout.Infinite);
        }

        /// <summary>
        /// Returns the input report with its report id at index 0, at least length + 1 bytes, or
        /// null when nothing arrives within timeout milliseconds.
        /// </summary>
        public byte[] readData(int length, int timeout)
        {
            if (stream == null)
                return null;
            byte[] report = new byte[Math.Max(length + 1, device.GetMaxInputReportLength())];
            stream.ReadTimeout = timeout;
            try
            {
                stream.Read(report, 0, device.GetMaxInputReportLength());
                return report;
            }
            catch (IOException)
            {
                return null;
            }
            catch (TimeoutException)
            {
                return null;
            }
        }
    }
}
