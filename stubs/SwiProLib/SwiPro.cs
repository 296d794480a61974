// Stand-in for SwiProLib, the unit's own library, whose protocol cannot be had. It holds one unit
// in memory, attached, so that ControlPro's device paths run against it; only the members that
// ControlPro calls are here, and what is written is what is read back.
// Starting state: vehicle switches 255 and radio switches 0, nothing stored (vehicle config 255,
// radio config 0, remap tables 0xFF, empty user memory), which ControlPro reads as a unit set for
// programming by computer. The product name is the Device1 text of ControlPro's dictionaries.
// JumpToBootloader detaches it, as a real unit leaves app mode.
using System;
using System.Linq;
using System.Text;

namespace SwiProLib
{
    public class SwiPro
    {
        private bool connected = true;
        private byte vehicleSwitches = 255;
        private byte radioSwitches = 0;
        private byte vehicleConfig = 255;
        private byte radioConfig = 0;
        private byte[] remapFunctions = Enumerable.Repeat((byte)0xFF, 16).ToArray();
        private byte[] remapPresses = Enumerable.Repeat((byte)0xFF, 16).ToArray();
        private byte[] userMemory = new byte[0];

        public bool isConnected()
        {
            return connected;
        }

        public void deviceChange()
        {
        }

        public void StartBackgroundWorkerThread()
        {
        }

        public void USB_getCurrentDipSwitches(ref byte vehicle, ref byte radio)
        {
            vehicle = vehicleSwitches;
            radio = radioSwitches;
        }

        public byte UMS_getVehicleConfig()
        {
            return vehicleConfig;
        }

        public byte UMS_getRadioConfig()
        {
            return radioConfig;
        }

        /// <summary>
        /// Returns 1 when written.
        /// </summary>
        public byte UMS_setVehicleConfig(byte config)
        {
            vehicleConfig = config;
            return 1;
        }

        public byte UMS_setRadioConfig(byte config)
        {
            radioConfig = config;
            return 1;
        }

        public void AMS_getRemapTable(ref byte[] functions, ref byte[] presses)
        {
            Array.Copy(remapFunctions, functions, 16);
            Array.Copy(remapPresses, presses, 16);
        }

        public void AMS_setRemapTable(ref byte[] functions, ref byte[] presses)
        {
            Array.Copy(functions, remapFunctions, 16);
            Array.Copy(presses, remapPresses, 16);
        }

        public string getUserMemory()
        {
            return Encoding.ASCII.GetString(userMemory);
        }

        /// <summary>
        /// Returns 0 when written.
        /// </summary>
        public byte SetUserMemory(byte[] data)
        {
            userMemory = (byte[])data.Clone();
            return 0;
        }

        public string getProductName()
        {
            return "CP2";
        }

        public string getProductVersion()
        {
            return "1.0";
        }

        public string[] getBootloaderVersions()
        {
            return new string[] { "1", "1.0" };
        }

        public void JumpToBootloader()
        {
            connected = false;
        }

        /// <summary>
        /// No car is wired to the unit in memory, so it reports no OE steering-wheel functions:
        /// both 31-byte lists are cleared.
        /// </summary>
        public void USB_getAvailableOeSwc(ref byte[] supported, ref byte[] codes)
        {
            Array.Clear(supported, 0, supported.Length);
            Array.Clear(codes, 0, codes.Length);
        }
    }
}
