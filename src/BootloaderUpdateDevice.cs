namespace ControlPro
{
    /// <summary>
    /// Bootloader only creates it.
    /// </summary>
    class BootloaderUpdateDevice
    {
    }
}
