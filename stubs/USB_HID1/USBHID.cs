// Stand-in for the USB_HID1 library, which cannot be had: the two HID faces of the one unit that
// SwiProLib's stand-in holds in memory (SwiProLib.Unit). Only the members that ControlPro calls
// are here.
// vid_1234/pid_0006 is the unit in bootloader mode. It answers each written report with one input
// report: 0xF0 gives the bootloader versions (reply bytes 2, 3, 4) and the product name (bytes
// 7-14), 0xF1 erases the flash, 0xF2 keeps one file line, 0xF3 runs what the flash holds.
// vid_1234/pid_0007 is the unit in app mode, for steering-wheel learning: it asks with a 0x23
// report until the 0x24 answer is written, then sends one learned-button report for each of its
// 16 remap slots and then the learning-complete report.
// A face is found by detectDevice only while the unit is in its mode, and counts as connected
// until the unit leaves that mode.
using System;
using System.Linq;
using System.Text;
using System.Threading;
using SwiProLib;

namespace USB_HID1
{
    public class USBHID
    {
        private const int unitVendorId = 0x1234;
        private const int bootloaderProductId = 0x0006;
        private const int appProductId = 0x0007;

        private readonly int vendorId;
        private readonly int productId;
        private bool found;

        /// <summary>
        /// Takes the ids in the forms the callers pass, "vid_1234" and "pid_0006", hexadecimal.
        /// </summary>
        public USBHID(string vid, string pid)
        {
            vendorId = Convert.ToInt32(vid.Substring(vid.IndexOf('_') + 1), 16);
            productId = Convert.ToInt32(pid.Substring(pid.IndexOf('_') + 1), 16);
        }

        /// <summary>
        /// True when these ids name the face that the unit shows in its present mode.
        /// </summary>
        private bool isPresent()
        {
            return vendorId == unitVendorId
                && (Unit.appMode ? productId == appProductId : productId == bootloaderProductId);
        }

        public void detectDevice()
        {
            found = isPresent();
        }

        public bool getConnectionState()
        {
            return found && isPresent();
        }

        /// <summary>
        /// data is [type, length, payload]. Returns false when the face is not connected.
        /// </summary>
        public bool writeData(byte[] data)
        {
            lock (Unit.Lock)
            {
                if (!getConnectionState())
                    return false;
                if (productId == appProductId)
                {
                    if (data[0] == 0x24)
                        Unit.learnedSlots = 0;
                    return true;
                }

                byte[] reply = new byte[64];
                reply[0] = data[0];
                switch (data[0])
                {
                    case 0xF0:
                        reply[2] = Unit.bootloaderMajor;
                        reply[3] = Unit.bootloaderMinor;
                        reply[4] = Unit.bootloaderVersion;
                        Encoding.ASCII.GetBytes(Unit.productName).CopyTo(reply, 7);
                        break;
                    case 0xF1:
                        Unit.flash.Clear();
                        Unit.firmwareInFlash = false;
                        break;
                    case 0xF2:
                        Unit.flash.Add(data.Skip(2).Take(data[1]).ToArray());
                        reply[2] = 1;
                        break;
                    case 0xF3:
                        run();
                        break;
                }
                Unit.replies.Enqueue(reply);
                Monitor.PulseAll(Unit.Lock);
                return true;
            }
        }

        /// <summary>
        /// Runs what the flash holds. The first line of the image written since the erase, decoded
        /// as the firmware file coding asks (each byte less 0x10 and its index), is a descriptor
        /// "%product,version,type,...". Type 2 is a firmware image: the unit goes back to app mode
        /// with that version. A bootloader or updater image sets the bootloader version, and the
        /// unit stays in bootloader mode, as one whose firmware was erased.
        /// </summary>
        private static void run()
        {
            if (Unit.flash.Count > 0)
            {
                byte[] line = Unit.flash[0];
                byte[] plain = line.Take(line.Length - 2).Select((b, i) => (byte)(b - 0x10 - i)).ToArray();
                string[] descriptor = plain.Length > 0 && plain[0] == '%' ? Encoding.ASCII.GetString(plain, 1, plain.Length - 1).Split(',') : new string[0];
                Unit.firmwareInFlash = descriptor.Length > 2 && descriptor[2] == "2";
                if (Unit.firmwareInFlash)
                    Unit.productVersion = descriptor[1];
                else if (descriptor.Length > 1 && byte.TryParse(descriptor[1], out byte version))
                    Unit.bootloaderVersion = version;
            }
            if (Unit.firmwareInFlash)
                Unit.appMode = true;
        }

        /// <summary>
        /// Waits until the unit sends a report.
        /// </summary>
        public byte[] readData(int length)
        {
            return readData(length, Timeout.Infinite);
        }

        /// <summary>
        /// Returns the input report with its report id at index 0, length + 1 bytes, or null when
        /// the face was not found or nothing arrives within timeout milliseconds.
        /// </summary>
        public byte[] readData(int length, int timeout)
        {
            byte[] report = new byte[length + 1];
            lock (Unit.Lock)
            {
                if (!found)
                    return null;
                if (productId == appProductId)
                {
                    if (!isPresent())
                        return null;
                    if (Unit.learnedSlots < 0)
                        report[1] = 0x23;
                    else if (Unit.learnedSlots < 16)
                    {
                        Unit.learnedSlots++;
                        report[4] = 0x01;
                    }
                    else
                    {
                        report[6] = 0x01;
                        Unit.learnedSlots = -1;
                    }
                    return report;
                }

                if (Unit.replies.Count == 0)
                    Monitor.Wait(Unit.Lock, timeout);
                if (Unit.replies.Count == 0)
                    return null;
                byte[] reply = Unit.replies.Dequeue();
                Array.Copy(reply, 0, report, 1, Math.Min(reply.Length, length));
                return report;
            }
        }
    }
}
