/*
 * Checks how Bootloader reads and flashes firmware files, using CodedLine to build file lines in
 * the coded form the bootloader expects. Descriptor tests check that getFileInfo splits a leading
 * line into fields and rewinds the stream. The flash test puts a SwiPro unit into its bootloader,
 * runs update, then runs runDevice. Other tests cover the no-device error and where getNextLine
 * splits lines.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ControlPro;
using SwiProLib;
using Xunit;

namespace ControlPro.Tests
{
    public class BootloaderTests
    {
        // A firmware file line: text coded as Bootloader.decryptLine undoes it (each byte plus
        // 0x10 and its index), then the raw end pair 0x20 0x21.
        private static byte[] CodedLine(string text)
        {
            // Each byte gets 0x10 plus its position, so 'A' (0x41) at index 2 becomes 0x53.
            byte[] line = Encoding.ASCII.GetBytes(text).Select((b, i) => (byte)(b + 0x10 + i)).ToArray();
            return line.Concat(new byte[] { 0x20, 0x21 }).ToArray();
        }

        [Fact]
        public void GetFileInfoReturnsTheDescriptorFieldsAndRewinds()
        {
            MemoryStream file = new MemoryStream(CodedLine("%CP2,R1.20,2,0,7").Concat(CodedLine("flash data")).ToArray());
            // Starting away from zero shows that getFileInfo resets the position itself.
            file.Seek(5, SeekOrigin.Begin);

            string[] info = new Bootloader().getFileInfo(file);

            // The leading '%' is dropped and the rest is split at commas.
            Assert.Equal(new[] { "CP2", "R1.20", "2", "0", "7" }, info);
            Assert.Equal(0, file.Position);
        }

        [Fact]
        public void GetFileInfoGivesNullWithoutADescriptor()
        {
            MemoryStream file = new MemoryStream(CodedLine("flash data"));

            // A first line without the leading '%' yields no fields.
            Assert.Null(new Bootloader().getFileInfo(file));
        }

        [Fact]
        public void UpdateFlashesAFirmwareFileAndRunDeviceBringsTheUnitBackWithItsVersion()
        {
            SwiPro unit = new SwiPro();
            unit.JumpToBootloader();
            Bootloader bootloader = new Bootloader();
            // updateDevice opens the file and hands on to update and to the completion handler,
            // which sets a MainWindow field that a test cannot load; the file is set as it does.
            MemoryStream file = new MemoryStream(CodedLine("%CP2,1.5,2,0,7").Concat(CodedLine("flash data 1")).Concat(CodedLine("flash data 2")).ToArray());
            // The private field is set by reflection, standing in for the file that updateDevice
            // would open.
            typeof(Bootloader).GetField("fileStream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bootloader, file);

            bootloader.update(new BackgroundWorker { WorkerReportsProgress = true }, new DoWorkEventArgs(0));
            Assert.Equal(0, bootloader.getLastError());

            bootloader.runDevice(0);
            Assert.True(unit.isConnected());
            // The version reported after the restart is the descriptor's second field.
            Assert.Equal("1.5", unit.getProductVersion());
            Assert.False(bootloader.isDeviceConnected());
        }

        [Fact]
        public void UpdateWithNoBootloaderDeviceEndsWithErrorOne()
        {
            Bootloader bootloader = new Bootloader();

            bootloader.update(new BackgroundWorker { WorkerReportsProgress = true }, new DoWorkEventArgs(0));

            Assert.False(bootloader.isDeviceConnected());
            // With no unit in bootloader mode, update ends with error code 1.
            Assert.Equal(1, bootloader.getLastError());
        }

        [Fact]
        public void GetNextLineEndsAtTheEndPairButNotAtIndexZero()
        {
            MemoryStream file = new MemoryStream(new byte[] { 0x20, 0x21, 0x41, 0x20, 0x21, 0x42 });
            byte[] line = new byte[64];

            // The pair at indexes 0 and 1 is kept as data, so the first line runs to the pair
            // after 0x41 (5 bytes). Then 0x42 ends at the stream's end (1), and an empty stream
            // gives 0.
            Assert.Equal(5, Bootloader.getNextLine(file, line));
            Assert.Equal(1, Bootloader.getNextLine(file, line));
            Assert.Equal(0, Bootloader.getNextLine(file, line));
        }
    }
}
