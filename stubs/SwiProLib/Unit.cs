// Part of the stand-in for the unit (see SwiPro.cs): the one unit in memory. Every SwiPro and
// every USB_HID1.USBHID object talks to it, so what is programmed stays. SwiPro is its app-mode
// library; USBHID holds its two HID faces and keeps the bootloader's flash and replies and the
// learning state here.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("USB_HID1")]

namespace SwiProLib
{
    internal static class Unit
    {
        /// <summary>
        /// Taken for every change that the two HID faces make; readers wait on it for replies.
        /// </summary>
        internal static readonly object Lock = new object();

        /// <summary>
        /// True in app mode, false in bootloader mode.
        /// </summary>
        internal static bool appMode = true;

        internal static byte vehicleSwitches = 255;
        internal static byte radioSwitches = 0x0F;
        internal static byte vehicleConfig = 255;
        internal static byte radioConfig = 0;
        internal static byte[] remapFunctions = Enumerable.Repeat((byte)0xFF, 16).ToArray();
        internal static byte[] remapPresses = Enumerable.Repeat((byte)0xFF, 16).ToArray();
        internal static byte[] userMemory = new byte[0];

        internal const string productName = "CP2";
        internal static string productVersion = "1.0";

        /// <summary>
        /// getBootloaderVersions gives bootloaderVersion and "bootloaderMajor.bootloaderMinor".
        /// </summary>
        internal static byte bootloaderVersion = 1;
        internal static byte bootloaderMajor = 1;
        internal static byte bootloaderMinor = 0;

        /// <summary>
        /// The lines written to the flash since the last erase. firmwareInFlash says whether the
        /// flash holds a firmware image that the unit can run in app mode.
        /// </summary>
        internal static readonly List<byte[]> flash = new List<byte[]>();
        internal static bool firmwareInFlash = true;

        /// <summary>
        /// The bootloader face's input reports not read yet, one for each written report.
        /// </summary>
        internal static readonly Queue<byte[]> replies = new Queue<byte[]>();

        /// <summary>
        /// -1 while the unit asks for learning (0x23) and waits for the answer; then the number of
        /// remap slots learned so far.
        /// </summary>
        internal static int learnedSlots = -1;
    }
}
