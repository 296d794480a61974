namespace ControlPro
{
    /// <summary>
    /// The device that Bootloader tracks. usbDevice is null while it is absent, and
    /// commandVersion 1 picks the 0x03/0x04/0x06 opcodes.
    /// </summary>
    class BootloaderDevice
    {
        public USB_HID1.USBHID usbDevice;
        public int commandVersion;
        public string descSerialNumber;
    }
}
