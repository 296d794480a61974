// Stand-in for SwiProLib, the unit's own library, whose protocol cannot be had. Every SwiPro talks
// to the one unit held in memory (Unit.cs), attached, so that ControlPro's device paths run
// against it; only the members that ControlPro calls are here, and what is written is what is
// read back.
// Starting state: app mode, vehicle switches 255 and radio switches 0x0F (the radio setting is
// stored on the unit), nothing stored (vehicle config 255, radio config 0, remap tables 0xFF,
// empty user memory), which ControlPro reads as a unit set for programming by computer. The
// product name is the Device1 text of ControlPro's dictionaries. JumpToBootloader puts the unit in
// bootloader mode, where only its USB_HID1 bootloader face answers, until it runs a firmware image.
using System;
using System.Text;

namespace SwiProLib
{
    public class SwiPro
    {
        public bool isConnected()
        {
            return Unit.appMode;
        }

        public void deviceChange()
        {
        }

        public void StartBackgroundWorkerThread()
        {
        }

        public void USB_getCurrentDipSwitches(ref byte vehicle, ref byte radio)
        {
            vehicle = Unit.vehicleSwitches;
            radio = Unit.radioSwitches;
        }

        public byte UMS_getVehicleConfig()
        {
            return Unit.vehicleConfig;
        }

        public byte UMS_getRadioConfig()
        {
            return Unit.radioConfig;
        }

        /// <summary>
        /// Returns 1 when written.
        /// </summary>
        public byte UMS_setVehicleConfig(byte config)
        {
            Unit.vehicleConfig = config;
            return 1;
        }

        public byte UMS_setRadioConfig(byte config)
        {
            Unit.radioConfig = config;
            return 1;
        }

        public void AMS_getRemapTable(ref byte[] functions, ref byte[] presses)
        {
            Array.Copy(Unit.remapFunctions, functions, 16);
            Array.Copy(Unit.remapPresses, presses, 16);
        }

        public void AMS_setRemapTable(ref byte[] functions, ref byte[] presses)
        {
            Array.Copy(functions, Unit.remapFunctions, 16);
            Array.Copy(presses, Unit.remapPresses, 16);
        }

        public string getUserMemory()
        {
            return Encoding.ASCII.GetString(Unit.userMemory);
        }

        /// <summary>
        /// Returns 0 when written.
        /// </summary>
        public byte SetUserMemory(byte[] data)
        {
            Unit.userMemory = (byte[])data.Clone();
            return 0;
        }

        public string getProductName()
        {
            return Unit.productName;
        }

        public string getProductVersion()
        {
            return Unit.productVersion;
        }

        public string[] getBootloaderVersions()
        {
            return new string[] { Unit.bootloaderVersion.ToString(), Unit.bootloaderMajor + "." + Unit.bootloaderMinor };
        }

        public void JumpToBootloader()
        {
            Unit.appMode = false;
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
