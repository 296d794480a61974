using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using ControlPro;
using Xunit;

namespace ControlPro.Tests
{
    public class BootloaderTests
    {
        // A firmware file line: text coded as Bootloader.decryptLine undoes it (each byte plus
        // 0x10 and its index), then the raw end pair 0x20 0x21.
        private static byte[] CodedLine(string text)
        {
            byte[] line = Encoding.ASCII.GetBytes(text).Select((b, i) => (byte)(b + 0x10 + i)).ToArray();
            return line.Concat(new byte[] { 0x20, 0x21 }).ToArray();
        }

        [Fact]
        public void GetFileInfoReturnsTheDescriptorFieldsAndRewinds()
        {
            MemoryStream file = new MemoryStream(CodedLine("%CP2,R1.20,2,0,7").Concat(CodedLine("flash data")).ToArray());
            file.Seek(5, SeekOrigin.Begin);

            string[] info = new Bootloader().getFileInfo(file);

            Assert.Equal(new[] { "CP2", "R1.20", "2", "0", "7" }, info);
            Assert.Equal(0, file.Position);
        }

        [Fact]
        public void GetFileInfoGivesNullWithoutADescriptor()
        {
            MemoryStream file = new MemoryStream(CodedLine("flash data"));

            Assert.Null(new Bootloader().getFileInfo(file));
        }

        [Fact]
        public void UpdateWithNoBootloaderDeviceEndsWithErrorOne()
        {
            Bootloader bootloader = new Bootloader();

            bootloader.update(new BackgroundWorker { WorkerReportsProgress = true }, new DoWorkEventArgs(0));

            Assert.False(bootloader.isDeviceConnected());
            Assert.Equal(1, bootloader.getLastError());
        }

        [Fact]
        public void GetNextLineEndsAtTheEndPairButNotAtIndexZero()
        {
            MemoryStream file = new MemoryStream(new byte[] { 0x20, 0x21, 0x41, 0x20, 0x21, 0x42 });
            byte[] line = new byte[64];

            Assert.Equal(5, Bootloader.getNextLine(file, line));
            Assert.Equal(1, Bootloader.getNextLine(file, line));
            Assert.Equal(0, Bootloader.getNextLine(file, line));
        }
    }
}
