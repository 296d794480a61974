/*
 * Drives a USB HID bootloader that erases a device's flash and rewrites it from a firmware file
 * read in space-and-'!' terminated lines. The constructor and deviceChange detect the device and
 * attach the connection to BootloaderDev. updateDevice opens the file and runs update on a
 * BackgroundWorker: update reports progress to the caller's handler or to the console default, and
 * flashCompleted runs when it ends. Each command goes out through sendReceive, whose reply is read
 * by a one-shot ReceiveThread that update and runDevice start just before sending. The threads
 * share recMsgBuf, recMsgCount, fileStream and lastError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using USB_HID1;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;

namespace ControlPro
{
    public class Bootloader
    {
        /// <summary>
        /// VID and PID strings passed to the USBHID constructor to pick the bootloader device.
        /// </summary>
        private const String btldrVid = "vid_1234";
        private const String btldrPid = "pid_0006";

        #region Function Variables
        public delegate void FlashComplete();
        public delegate void ProgressUpdater(Object sender, ProgressChangedEventArgs e);
        /// <summary>
        /// Caller-supplied progress handler; when null, updateDevice uses the console-printing
        /// progressUpdate instead.
        /// </summary>
        private ProgressUpdater progressFunc = null;
        /// <summary>
        /// Invoked as the last step of flashCompleted, on success and on failure alike; null means
        /// nobody is told.
        /// </summary>
        private FlashComplete flashCompleteFunc = null;
        #endregion

        /// <summary>
        /// Set by each updateDevice call and read by flashCompleted once update has finished.
        /// </summary>
        private bool runAfterUpdate = false;
        List<BootloaderDevice> deviceList;
        List<BootloaderUpdateDevice> workerList;
        /// <summary>
        /// Reply bytes copied by ReceiveThread, starting from byte 1 of what readData returns;
        /// StartBackgroundWorkerThread allocates a new buffer for every exchange.
        /// </summary>
        byte[] recMsgBuf;
        /// <summary>
        /// Handshake between ReceiveThread and sendReceive: 0 means waiting, 1 means a reply is in
        /// recMsgBuf, 0xFF means the read gave nothing. It is volatile so the busy-wait in
        /// sendReceive sees the write made on the other thread.
        /// </summary>
        volatile UInt16 recMsgCount = (UInt16)0;
        BackgroundWorker bgWorker;

        private USB_HID1.USBHID usbConn;
        BootloaderDevice BootloaderDev;
        BootloaderUpdateDevice BootloaderUpdateDev = new BootloaderUpdateDevice();
        /// <summary>
        /// Opened by updateDevice, read on the worker thread by update, and closed by
        /// flashCompleted.
        /// </summary>
        Stream fileStream = null;
        /// <summary>
        /// Result codes set by update: 0 success, 1 no device, 2 erase refused, 3 last reply empty,
        /// 5 a line failed six times in a row. flashCompleted treats any non-zero value as failure.
        /// </summary>
        int lastError = 0;
        
        /// <summary>
        /// Chains to the parameterless constructor, so detection runs before the handler is stored.
        /// </summary>
        public Bootloader(ProgressUpdater func) : this() 
        {
            this.progressFunc = new ProgressUpdater(func);
        }

        public Bootloader()
        {
            this.BootloaderDev = new BootloaderDevice();
            
            this.usbConn = new USBHID(btldrVid, btldrPid);
            this.usbConn.detectDevice();

            if (this.usbConn.getConnectionState() == true)
            {
                Console.WriteLine("Bootloader device connected");
                // usbDevice is non-null only while detection finds the device; update checks it
                // before erasing.
                this.BootloaderDev.usbDevice = this.usbConn;
            }                
            else
            {
                Console.WriteLine("Bootloader device not connected");
                this.BootloaderDev.usbDevice = null;
            }
                
        }
        
        /// <summary>
        /// Repeats the constructor's detection and returns the new connection state.
        /// </summary>
        public bool deviceChange()
        {
            this.usbConn.detectDevice();
            if (this.usbConn.getConnectionState() == true)
            {
                Console.WriteLine("Bootloader device connected");
                this.BootloaderDev.usbDevice = this.usbConn;
            }
            else
            {
                Console.WriteLine("Bootloader device not connected");
                this.BootloaderDev.usbDevice = null;
            }

            return this.usbConn.getConnectionState();
        }

        /* Return the product name currently set within the device */
        public String getProductName()
        {
            if (this.usbConn.getConnectionState() == false)
                return (String)Application.Current.Resources["txt_None"];

            byte[] data = new byte[64];
            // Command 0xF0 returns an info reply; the product name is read from its eight bytes at
            // offsets 7 to 14.
            this.sendReceive(0xF0, null, 0, data);

            String productName = System.Text.Encoding.UTF8.GetString(data, 7, 8);

            String pattern = "([A-Za-z0-9-]+)";
            Regex rx = new Regex(pattern, RegexOptions.IgnoreCase);
            // Keeps only the first run of letters, digits and hyphens, so trailing padding drops
            // off; eight bytes reading "X1-A 99" plus a zero give "X1-A".
            Match matches = rx.Match(productName);

            if (matches.Success)
            {
                productName = matches.Groups[0].ToString();
            }
            else
            {
                productName = (String)Application.Current.Resources["txt_None"];
            }

            return productName;


        }

        /// <summary>
        /// Reads the same 0xF0 reply as getProductName. Element 0 is byte 4 as a decimal number;
        /// element 1 joins bytes 2 and 3, so 1 and 7 give "1.7". Returns null when disconnected.
        /// </summary>
        public String[] getBootloaderVersions()
        {
            if (this.usbConn.getConnectionState() == false)
                return null;

            byte[] data = new byte[64];
            this.sendReceive(0xF0, null, 0, data);

            String[] tmpStr = new String[2];
            tmpStr[0] = data[4].ToString();
            tmpStr[1] = data[2].ToString() + "." + data[3].ToString();

            return tmpStr;

        }


        public void setFlashCompleteCallback(FlashComplete func)
        {
            this.flashCompleteFunc = new FlashComplete(func);
        }

        public void setFlashProgressCallback(ProgressUpdater func)
        {
            this.progressFunc = new ProgressUpdater(func);
        }

        public bool isDeviceConnected()
        {
            return this.usbConn.getConnectionState();
        }

        /// <summary>
        /// dev is not read; the value always comes from the single BootloaderDev.
        /// </summary>
        public string getDescSn(int dev)
        {
            return BootloaderDev.descSerialNumber;
        }

        /// <summary>
        /// Returns at once, since the flashing runs on a new BackgroundWorker. A missing or
        /// unreadable file throws here, on the caller's thread, before any worker starts. The
        /// argument 0 given to RunWorkerAsync is not read by update.
        /// </summary>
        public void updateDevice(string filePath, bool runAfterUpdate)
        {
            ProgressUpdater progressUpdate;
            if (this.progressFunc != null)
            {
                progressUpdate = new ProgressUpdater(this.progressFunc);
            }
            else
            {
                progressUpdate = new ProgressUpdater(this.progressUpdate);
            }
            this.runAfterUpdate = runAfterUpdate;
            this.fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            BackgroundWorker bw = new BackgroundWorker();

            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(update);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(flashCompleted);
            bw.ProgressChanged += new ProgressChangedEventHandler(progressUpdate);

            // Call the background thread
            bw.RunWorkerAsync(0);
        }

        /// <summary>
        /// Expects UserState to be a byte array holding a device number at [0] and a phase at [1],
        /// 0 for download. update always passes two zero bytes, and a percentage of -1 signals a
        /// write that failed for good.
        /// </summary>
        public void progressUpdate(Object sender, ProgressChangedEventArgs e)
        {
            byte[] buff = (byte[])e.UserState;

            Console.WriteLine("Default: Dev " + buff[0] + ": " + e.ProgressPercentage + "% for " + (buff[1] == 0 ? "download" : "verify"));
        }

        /// <summary>
        /// Runs after update() returns or throws, and closes the file updateDevice opened. The
        /// result comes from lastError, and an exception from update() is a failure whatever
        /// lastError holds. The device is restarted only on success and only if runAfterUpdate was
        /// requested. The callback runs last, after MainWindow.flashCompletedResult is set.
        /// </summary>
        private void flashCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            int devNum;
            int status;

            // update also closes the stream on success; closing a FileStream twice is harmless.
            this.fileStream.Close();

            // Only one device is handled, so the number is always 0.
            devNum = 0;
            status = lastError;
            

            Console.WriteLine("Dev " + devNum + " done. Status " + status);

            if (status != 0 || e.Error != null)
            {            
                Console.WriteLine("FlashComplete: Failed");
                MainWindow.flashCompletedResult = false;
            }
            else
            {
                MainWindow.flashCompletedResult = true;

                string[] desc = new string[5];
                    
                if (runAfterUpdate == true)
                {
                    Console.WriteLine("Running device " + devNum);
                    // Runs on the thread that receives RunWorkerCompleted, and blocks there until
                    // ReceiveThread answers.
                    runDevice(devNum);
                }
                else
                {
                    Console.WriteLine("Not running device " + devNum);
                }
            }
            Console.WriteLine("Flashing completed");
            if (flashCompleteFunc != null)
            {
                flashCompleteFunc();
            }
        }

        public void runDevice(int devNum)
        {
            Console.WriteLine("In runDevice.......");
            byte[] data = new byte[64];

            // Started before the command is written, so the reply is not missed and recMsgCount is
            // cleared first.
            this.StartBackgroundWorkerThread();

            // Command version 1 uses 0x06 to start the firmware; any other version uses 0xF3. Byte
            // 2 of the reply is printed.
            if (this.BootloaderDev.commandVersion == 1)
            {
                sendReceive(0x06, null, 0, data);
            }
            else
            {
                sendReceive(0xF3, null, 0, data);
            }
            Console.WriteLine(String.Format("Run device {0}", data[2]));
            Console.WriteLine("==============================================================================================================================================================");
            Console.WriteLine("==============================================================================================================================================================");
            
        }

        public String[] getFileInfo(Stream fileStream)
        {
            byte[] dataArray = new byte[64];
            byte[] data = new byte[62];
            byte[] decryptedData = new byte[62];
            fileStream.Seek(0, SeekOrigin.Begin);
            // Reads at most 64 bytes, up to and including the raw space-and-'!' terminator.
            int length = getNextLine(fileStream, dataArray);

            decryptLine(dataArray);
            // Rewinds again so a later update reads the file from its first byte.
            fileStream.Seek(0, SeekOrigin.Begin);
            // Check for info descriptor
            if (dataArray[0] == '%')  // Yes, we have an info descriptor
            {
                // Takes the text between the leading '%' and the two terminator bytes: a decoded
                // line "%A,B,C" plus the two-byte terminator, length 8, gives "A,B,C" and then
                // three fields.
                String dataString = System.Text.Encoding.Default.GetString(dataArray, 1, length - 1 - 2);

                String[] splitChar = dataString.Split(',');

                foreach (String x in splitChar)
                {
                    Console.WriteLine(x);
                }
                return splitChar;
            }
            else
            {
                return null;
            }
        }

        
        /// <summary>
        /// Prepares one reply read: a fresh 65-byte buffer and a worker that reads once. The
        /// timeout goes to readData; erase passes 5000 and other calls use 500.
        /// </summary>
        public void StartBackgroundWorkerThread(int timeout)
        {
            this.recMsgBuf = new byte[65];
            // Reset before the worker starts, so sendReceive waits for this exchange's reply.
            this.recMsgCount = 0;

            bgWorker = new BackgroundWorker();  
            bgWorker.DoWork += new DoWorkEventHandler(ReceiveThread);
            bgWorker.RunWorkerAsync(timeout);
        }

        public void StartBackgroundWorkerThread()
        {
            this.StartBackgroundWorkerThread(500);
        }

        /// <summary>
        /// Reads exactly once, since the loop breaks after its first pass, then publishes 1 or 0xFF
        /// in recMsgCount.
        /// </summary>
        private void ReceiveThread(object sender, DoWorkEventArgs e)
        {
            int timeout = (int)e.Argument;
            byte[] buf;

            this.recMsgCount = 0;
            while (true)
            {
                buf = this.usbConn.readData(64, timeout);
                if (buf != null)
                {
                    // Skips the first byte of the read buffer and copies the next 64 bytes.
                    Array.Copy(buf, 1, recMsgBuf, 0, 64);
                    this.recMsgCount = 1;
                }
                else
                {
                    this.recMsgCount = 0xFF;
                }
                break;
            }

        }

        /// <summary>
        /// The frame is [type, length, payload]. For example, type 0xF2 with 40 bytes of payload is
        /// a 42-byte write. The length is cast to a byte. Type 0x00 writes nothing, so success
        /// stays false and no reply is awaited. A reply that does not come in time also gives false.
        /// </summary>
        private bool sendReceive(int outMsgType, byte[] outMsg, int outLength, byte[] returnData)
        {
            bool success = false;
            
            if (outMsgType != 0x00)
            {
                byte[] writeMsg = new byte[2 + outLength];
                writeMsg[0] = (byte)outMsgType;
                // The length is cast to a byte, so 300 would be sent as 44.
                writeMsg[1] = (byte)outLength;
                if (outLength > 0)
                {
                    Array.Copy(outMsg, 0, writeMsg, 2, outLength);
                }
                // A failed write skips the wait, so the reply that ReceiveThread may still read is
                // never used.
                success = this.usbConn.writeData(writeMsg);

            }
            
            // Listen for a response if we want one
            if (returnData != null && success == true)
            {
                // Read from board.. hit timeout if too long
                byte[] holder = Enumerable.Repeat((byte)0, 64).ToArray();
                                
                // Busy-waits until ReceiveThread leaves 0. A timeout (0xFF) leaves returnData
                // unchanged and the exchange counts as failed.
                do
                {
                    // Wait for the receive thread
                } while (this.recMsgCount == 0); 
                // Copies returnData.Length bytes; every caller passes 64, within the 65-byte
                // buffer.
                if (this.recMsgCount == 1)
                {
                    // Copy the block into the return block
                    for (int i = 0; i < returnData.Length; i++)
                    {
                        returnData[i] = this.recMsgBuf[i];
                    }
                }
                else
                    success = false;
            }
            return success;
        }
        

        /// <summary>
        /// Runs on the worker thread. It checks the device, erases the flash and then sends the
        /// file line by line, retrying a failed line, and records the outcome in lastError for
        /// flashCompleted. Lines are sent as read from the file, without decryptLine.
        /// </summary>
        public void update(Object sender, DoWorkEventArgs e)
        {
            if (this.BootloaderDev.usbDevice == null || this.BootloaderDev.usbDevice.getConnectionState() == false)
            {
                lastError = 1;
                return;
            }

            BackgroundWorker worker = sender as BackgroundWorker;
                        
            byte[] buffer = new byte[2];
            buffer[0] = 0;
            buffer[1] = 0;

            int dataCount = 0;
            int lengthWritten = 0;
            int msgsWritten = 0;
            Stopwatch swProgram = new Stopwatch();
            Stopwatch swVerify = new Stopwatch();
            swProgram.Reset();
            swVerify.Reset();
            swProgram.Start();
            byte[] dataArray = new byte[64];
            byte[] data = new byte[64];

            int status = dataCount;
            
            long fileLength = this.fileStream.Length;

            Console.WriteLine("FirmwareUpdate: file length {0}", fileStream.Length);
            // Erase the whole flash
            if (this.BootloaderDev.commandVersion == 1)
            {
                // Erase waits up to 5000 instead of the default 500.
                this.StartBackgroundWorkerThread(5000);
                sendReceive(0x03, null, 0, data);
            }
            else
            {
                this.StartBackgroundWorkerThread(5000);
                sendReceive(0xF1, null, 0, data);
            }
            // For both command versions the erase counts as done only when byte 0 is 0xF1 and byte
            // 2 is 0.
            if (data[0] == 0xF1 && data[2] == 0)
            {
                Console.WriteLine(String.Format("FirmwareUpdate: Erased chip : {0} {1}", data[1], data[2]));
            }
            else
            {
                Console.WriteLine("Failed to erase the chip");
                lastError = 2;
                return;
            }
            
            // Sends from the first byte, so an info line beginning with '%' is sent too.
            fileStream.Seek(0, SeekOrigin.Begin);
            worker.ReportProgress(0, buffer);

            int loops = 0;
            int errorCounter = 0;
            int dataCounter = 0;

            while (fileLength > 0)
            {
                bool status1 = false;
                // After a failure, dataArray and dataCounter are kept, so the same line is sent
                // again.
                if (errorCounter == 0)
                    dataCounter = getNextLine(fileStream, dataArray);

                if (this.BootloaderDev.commandVersion == 1)
                {
                    this.StartBackgroundWorkerThread();
                    status1 = sendReceive(0x04, dataArray, (UInt16)dataCounter, data);
                }
                else
                {
                    this.StartBackgroundWorkerThread();
                    status1 = sendReceive(0xF2, dataArray, (UInt16)dataCounter, data);
                }
                // A reply counts as bad when sendReceive fails or when byte 2 is not 1 and byte 3
                // is not 0 together; bytes 0 and 1 are bad, while 0 and 0 pass.
                if ((data[2] != 1 && data[3] != 0) || !status1)
                {
                    errorCounter++;
                    Console.WriteLine("Failed to write flash data " + errorCounter);
                    // The counter reaches 6 on the sixth straight failure of one line, which ends
                    // the update with code 5 and reports -1.
                    if (errorCounter > 5)
                    {
                        lastError = 5;
                        worker.ReportProgress(-1, buffer);
                        return;
                    }
                }
                else
                {
                    errorCounter = 0;
                    lengthWritten += dataCounter;
                    // fileLength counts the bytes not yet sent; the loop ends when every byte of
                    // the stream has been sent.
                    fileLength -= dataCounter;
                    loops++;
                    msgsWritten += 1;
                    // For a 1000-byte file with 250 bytes left, this reports 75.
                    worker.ReportProgress((int)((double)(this.fileStream.Length - fileLength) / (double)(this.fileStream.Length) * 100), buffer);
                }
                
            }
            Console.WriteLine(loops + " lines read");
            
            // Checks byte 0 of the last reply; for an empty file the loop never runs and data
            // still holds the erase reply.
            if (data[0] == 0)
            {
                Console.WriteLine("Failed to write flash");
                lastError = 3;
            }
            else
            {
                worker.ReportProgress(100, buffer);
                Console.WriteLine("Sent {0} messages", msgsWritten);
                swProgram.Stop();
                Console.WriteLine(String.Format("Program {0} Verify {1}", swProgram.ElapsedMilliseconds, swVerify.ElapsedMilliseconds));
                lastError = 0;
                Console.WriteLine("Update complete done..");
                this.fileStream.Close();
            }
        }

        /// <summary>
        /// Reads bytes into dataArray until the raw pair 0x20 0x21 has been stored, the array is
        /// full or the stream ends, and returns the count with the terminator included. "AB !"
        /// returns 4. It returns 0 at the end of the stream, and a pair at indexes 0 and 1 does not
        /// end the line.
        /// </summary>
        public static int getNextLine(Stream fileStream, byte[] dataArray)
        {
            bool foundEol = false;
            int lineLength = 0;

            while (foundEol == false && lineLength < dataArray.Length)
            {
                int value = fileStream.ReadByte();
                if (value < 0)
                    break;
                dataArray[lineLength] = (byte)value;
                if (lineLength > 1 && dataArray[lineLength - 1] == 0x20 && dataArray[lineLength] == 0x21)
                    foundEol = true;
                lineLength++;
            }
            return lineLength;
        }

        /// <summary>
        /// Works in place on the whole array, whatever the line length, and returns the same array.
        /// Each byte loses 0x10 plus its index, modulo 256; position stays 0, so its term adds
        /// nothing. For example, 0x45 at index 3 becomes 0x32.
        /// </summary>
        public static byte[] decryptLine(byte[] line)
        {
            
            int i;
            int position = 0;
            
            for (i = 0; i < line.Length; i++)
            {
                line[i] = (byte)(line[i] - 0x10 - i - (position % 107));
            }
            return line;
        }

        public int getLastError()
        {
            return lastError;
        }
    }
}
