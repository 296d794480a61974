/*
 * Handles firmware updates and parts of the vehicle configuration page for the main window. For
 * firmware, updateFirmware finds the product name, gets an update file from checkForUpdate or a
 * file dialog, and reads the binary names from AppSettings. It then hands off to startUpdate,
 * which forces the device into bootloader mode, registers the flash callbacks and flashes either
 * one firmware binary or a chain of three. In the chain, flashCompleteCallback advances the shared
 * nextUpdateStep and enables startNextUpdateTimer, whose tick starts the next step;
 * workerThread_ProgressChanged maps each step's percentage onto a single bar. The fields
 * initialDir, NumberOfUpdates, fileToUpdate and the three file-name fields carry state between
 * these calls. The rest downloads the device and radio replacement part lists into comboboxes,
 * positions the vehicle selectors, fills the Make list from cached car data and replays saved
 * selections.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ControlPro
{
    public partial class MainWindow : System.Windows.Window
    {
        #region updateFirmware Functions

        //Download latest VERSION_CHECK json file and then get the list of devices and fill in the combobox
        private void populateDeviceList()
        {

            // The list starts empty and is thrown away on any failure; in every case the prompt
            // item is then inserted at index 0, so the combobox always has at least that entry.
            List<ComboboxItem> list = new List<ComboboxItem>();
            try
            {

                string s;
                // The download is synchronous, so the window waits until the server answers or the
                // call throws.
                using (WebClient wb = new WebClient())
                    s = wb.DownloadString(globalWebPage + "devicelist&manufacturer=" + manufacturer + "&language=" + AppLanguage);

                // A blank response adds no devices, so only the prompt item is shown.
                if (!string.IsNullOrWhiteSpace(s))
                {
                    var javaScriptSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // JavaScriptSerializer turns a JSON array into an ArrayList inside the object
                    // dictionary, which is what the cast below depends on. A missing "devicelist"
                    // key throws KeyNotFoundException, and the catch handles that the same way as
                    // having no connection.
                    var dictionary = javaScriptSerializer.Deserialize<Dictionary<string,object>>(s);

                    var list1 = dictionary["devicelist"];

                    ArrayList a1 = (ArrayList)list1; //Convert from object to ArrayList
                    foreach (var item in a1)
                    {
                        // Text and Value are both the item's string form; for example, ["A","B"]
                        // gives two items, each with Text equal to Value.
                        list.Add(new ComboboxItem() { Text = item.ToString(), Value = item.ToString() });
                    }
                    
                       
                }

            }
            catch (Exception ex)
            {
                //Show error message that they don't have internet connection
                CustomMsg1.Show1((string)Application.Current.Resources["Error_InternetNA"], (string)Application.Current.Resources["txt_OK"], this);

                // Items added before the exception are discarded, so a partial list is never
                // shown.
                list = new List<ComboboxItem>();
                //Write to Log & Console
                Console.WriteLine(ex.Message);
            }

            //Now add devices in
            list.Insert(0, new ComboboxItem()
            {
                Text = (string)Application.Current.Resources["txt_SelectDevice"],
                Value = ""
            });

            //add everything in to field
            cb_devicePick_UpdateFirmware.ItemsSource = list;

            // Index 0 is the prompt, whose Value is an empty string.
            cb_devicePick_UpdateFirmware.SelectedIndex = 0;


        }//End populateDeviceList


        /// <summary>
        /// The file is chosen in one of three ways. When adminSelectFile is false, checkForUpdate
        /// supplies it and counter is forced to 1. When adminSelectFile is true and counter is 0, a
        /// file dialog is opened. When adminSelectFile is true and counter is non-zero,
        /// cpxUpdateFilePath is used as given.
        /// </summary>
        private void updateFirmware(int counter = 0, string cpxUpdateFilePath = null, bool adminSelectFile = false)
        {
            try
            {
                Console.WriteLine("updateFirmware...");
                string name = "";
                UpdateNext = false;
                // Switches to the update tab before any checks, so the error paths below show
                // their messages over that page.
                UpdateControlPro.IsSelected = true;

                //off device
                if (getProductLabel() == null || getProductLabel().Contains((string)Application.Current.Resources["txt_None"]))
                {
                    //select device page
                    devicePick_UpdateFirmware.Visibility = Visibility.Visible;
                    // With no device label, or a label containing the txt_None text, the
                    // device-pick panel is shown with a freshly downloaded list and nothing is
                    // flashed.
                    FirmwareGrid2.Visibility = Visibility.Hidden;
                    populateDeviceList(); //Fill in the list of the devices
                    return;
                }

                FirmwareGrid2.Visibility = Visibility.Visible;
                devicePick_UpdateFirmware.Visibility = Visibility.Hidden;

                //update setup
                lblwarning.Visibility = Visibility.Visible;
                // The bar is reset so the first progress report starts from zero.
                bar1.Value = 0;

                button11.Background = FillBackground(@"Resources\" + themeColor + @"\button-bg-double-line.png");
                button12.Background = FillBackground(@"Resources\" + themeColor + @"\button-bg-double-line-hover.png");

                // The window stays disabled through the flash. The catch blocks and the
                // missing-file path in startUpdate(UpdateStep) enable it again.
                mainWindow.IsEnabled = false;

                //busy cursor
                this.Cursor = Cursors.Arrow;
                this.Cursor = Cursors.Wait;

                string filePath = null;
                string productName = null;

                // The product name is taken from the running device first, then from a device in
                // bootloader mode, then from the recovery label. If none of these applies it stays
                // null, and null + "FM" gives the AppSettings key "FM".
                if (SwiCpx.isConnected())
                {
                    SwiCpx.StartBackgroundWorkerThread();
                    productName = SwiCpx.getProductName();
                }
                else if (SwiCPxBtldr.isDeviceConnected())
                {
                    SwiCPxBtldr.StartBackgroundWorkerThread();
                    productName = SwiCPxBtldr.getProductName();
                    if (productName == "None")
                    {
                        // When the bootloader reports "None", the connected-device label is used
                        // with " (Recovery)" removed; for example, "X (Recovery)" becomes "X".
                        productName = lbldevConnected.Text.Replace(" (Recovery)", "");
                    }
                }
                else if (RecoveryModeActive)
                {
                    productName = getProductLabel().Replace(" (Recovery)", "");
                }

                if (!adminSelectFile)
                {
                    // checkForUpdate returns the path of the update file or null. Setting counter
                    // to 1 further down skips the dialog branch, so the first line of that file is
                    // read instead.
                    cpxUpdateFilePath = checkForUpdate(true, false);
                    if (cpxUpdateFilePath == null)
                    {
                        // An up-to-date result is told apart from a failure by comparing the label
                        // text that checkForUpdate sets.
                        if ((string)lbl_CheckForUpdate.Content == (string)Application.Current.Resources["Message_SoftwareUptoDate"])
                        {
                            CustomMsg1.Show1((string)Application.Current.Resources["Message_SoftwareUptoDate"], (string)Application.Current.Resources["txt_OK"], this);
                        }
                        else
                        {
                            CustomMsg1.Show1((string)Application.Current.Resources["Error_IssueUpdating_NoFile"], (string)Application.Current.Resources["txt_OK"], this);
                            // After the no-file message, the check runs again with its first flag
                            // false.
                            checkForUpdate(false, false);
                        }

                        // checkForUpdate has enabled the window again; the wait cursor set above
                        // is put back here.
                        this.Cursor = Cursors.Arrow;
                        CheckForUpdate.IsSelected = true;
                        return;
                    }

                    counter = 1;
                }

                //--------------------------------------------------
                //We want to set the filepath
                //--------------------------------------------------
                if (counter == 0)
                {
                    // The process's current directory is the fallback starting folder when no
                    // firmware directory setting exists.
                    string currentDir = Directory.GetCurrentDirectory();
                    var setfirmwarePath = getFirmwareDirectory(); //Gets the INI setting of FirmwareFilepath
                    Console.WriteLine("Update setfirmwarePath = " + setfirmwarePath);

                    // A path containing \files anywhere, in any case, is left as it is; otherwise
                    // \Files is appended. No setting leaves it null for the check below.
                    if (setfirmwarePath != null && !setfirmwarePath.ToLower().Contains("\\files"))
                        setfirmwarePath = getFirmwareDirectory() + "\\Files";

                    Console.WriteLine("Now Update setfirmwarePath = " + setfirmwarePath);

                    // Only .pufx files can be picked.
                    Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                    ofd.Filter = " Firmware Files (*.pufx)|*.pufx";
                    // If the setting exists but the folder does not, InitialDirectory is left
                    // unset and the dialog picks its own starting folder.
                    if (setfirmwarePath == null)
                        ofd.InitialDirectory = (currentDir + "\\Firmware\\Files");
                    else
                        if (Directory.Exists(setfirmwarePath))
                            ofd.InitialDirectory = setfirmwarePath;

                    // RestoreDirectory puts the process's current directory back after the dialog
                    // closes, so later GetCurrentDirectory calls are unaffected by the folder the
                    // user browsed to.
                    ofd.RestoreDirectory = true;

                    if (ofd.ShowDialog() == true)
                    {
                        filePath = ofd.FileName;
                        // GetFileInfo returns null when the decoded first byte is not '%';
                        // otherwise slot 3 holds the header's third field.
                        string[] fileInfo = GetFileInfo(filePath);
                        // Slot 3 is the third comma field of the decoded header; only "2" is
                        // accepted as a firmware file, and a file without the header is not one.
                        if (fileInfo == null || fileInfo[3] != "2")
                        {
                            CustomMsg1.Show1((string)Application.Current.Resources["Warning_notaFirmwareFile"], (string)Application.Current.Resources["txt_OK"], this);
                            MainMenuClick("menu_Firmwarebtn");
                            return;
                        }

                        cpxUpdateFilePath = filePath;
                        // initialDir keeps a trailing backslash; for example, C:\FW\Files\a.pufx
                        // gives C:\FW\Files\. The single-file case in startUpdate appends the file
                        // name with no separator, so it depends on this backslash.
                        initialDir = filePath.Remove(filePath.LastIndexOf('\\')) + "\\" ;
                    }
                    else
                    {
                        // On cancel, the bootloader gets runDevice(0), both update flags are set
                        // to show the update is over, and the firmware menu is reopened after a
                        // 200 ms pause.
                        CustomMsg1.Show1((string)Application.Current.Resources["Message_UpdateCanceled"], (string)Application.Current.Resources["txt_OK"], this);
                        SwiCPxBtldr.runDevice(0);
                        UpdateControlPRO = false;
                        UpdateCancelorComplete = true;
                        Thread.Sleep(200);
                        MainMenuClick("menu_Firmwarebtn");
                        return;
                    }
                }
                else
                {
                   
                    // Here the given file is a text file whose first line is the folder holding
                    // the binaries. The reader is closed straight after that line is read.
                    filePath = cpxUpdateFilePath;
                    StreamReader sr = new StreamReader(filePath);
                    initialDir = sr.ReadLine();
                    sr.Close();
                }

                //--------------------------------------------------------------------
                //Gets the current firmware versions from AppSettings
                //Determines what files are being updated. Add in warning here
                //--------------------------------------------------------------------

                string updateFWOnly = "";
                // These hold the firmware, bootloader and bootloader-updater file names, in the
                // order startUpdate uses them for a three-step run.
                string fwVerName = "";
                string blVerName = "";
                string bluVerName = "";

                int updateCount = 0;

                if (!adminSelectFile)
                {

                    this.Cursor = Cursors.Arrow;

                    // DirectoryInfo.ToString returns the path as it was given, so di + name below
                    // is plain string joining. The firmware-only test inserts a backslash; the
                    // three-file test relies on initialDir already ending in one.
                    DirectoryInfo di = new DirectoryInfo(initialDir);

                    Console.WriteLine("firmware check...");
                    // Each key is the product name followed by a suffix; for product P1 the keys
                    // read are P1UpdateFWOnly, P1FM, P1BL and P1BLU.
                    NameValueCollection nvc = ConfigurationManager.AppSettings;

                    //look for pufx name entry
                    updateFWOnly = nvc[productName + "UpdateFWOnly"] ?? "Not Found";
                    // Only "true" gives a single firmware flash. "false", a missing key or any
                    // other value gives the three-step chain.
                    updateCount = (updateFWOnly == "true" && updateFWOnly != "Not Found" ? 1 : 3);

                    fwVerName = nvc[productName + "FM"] ?? "Not Found";
                    blVerName = nvc[productName + "BL"] ?? "Not Found";
                    bluVerName = nvc[productName + "BLU"] ?? "Not Found";

                    // flag is set in three cases: firmware-only with its name or file missing, no
                    // UpdateFWOnly key at all, or "false" with any of the three names or files
                    // missing. A value such as "TRUE" fails all three tests, so the update
                    // continues with flag 0 and updateCount 3.
                    int flag = 0;

                    if (updateFWOnly == "true" && (fwVerName == "Not Found" || !File.Exists(di + @"\" + fwVerName)))
                    {
                        flag = 1;
                    }
                    else if (updateFWOnly == "Not Found")
                    {
                        flag = 1;
                    }
                    else if ((updateFWOnly == "false") && (fwVerName == "Not Found" || blVerName == "Not Found" || bluVerName == "Not Found"
                         || !File.Exists(di + fwVerName) || !File.Exists(di + blVerName) || !File.Exists(di + bluVerName)))
                    {
                        flag = 1;
                    }

                    if (flag == 1)
                    {
                        if (counter == 1)
                        {
                            CustomMsg1.Show1((string)Application.Current.Resources["Error_UpdateFilesNotFound"], (string)Application.Current.Resources["txt_OK"], this);
                            MainMenuClick("menu_Firmwarebtn");
                            return;
                        }
                        else
                        {
                            redownloadUpdateFiles(); //Re-downloads the latest Control Pro app and place all the files in the Firmware folder inside Documents
                            return;
                        }
                    }

                }
                else
                {
                    // The name is taken from the last backslash to the end, and the backslash is
                    // then removed; for example, C:\FW\a.pufx gives "\a.pufx", then "a.pufx". A
                    // path with no backslash makes Substring throw, and the catch below reports it
                    // as an update error.
                    fwVerName = cpxUpdateFilePath.Substring(cpxUpdateFilePath.LastIndexOf('\\'), cpxUpdateFilePath.Length - cpxUpdateFilePath.LastIndexOf('\\')).Replace(@"\", "");
                    // The bootloader names are placeholders here, because a count of 1 never reads
                    // them.
                    updateCount = 1; //We just update this one manually selected file
                    blVerName = "None";
                    bluVerName = "None";
                    updateFWOnly = "true";

                }

                //--------------------------------------------------------------------
                //Decide at this point whether we just update just the firmware or all 3 binaries
                //--------------------------------------------------------------------

                Console.WriteLine("begin updating device");
                // From here on, the overload taking a count drives the flash.
                startUpdate(updateCount, fwVerName, blVerName, bluVerName);

            }
            catch (Exception e)
            {
                // Any exception shows the generic update error, logs the full exception, returns
                // to the configure view and re-enables the window.
                CustomMsg1.Show1((string)Application.Current.Resources["Error_IssueUpdating"], (string)Application.Current.Resources["txt_OK"], this);
                WriteToLog("Error Updating: " + e.ToString());
                Console.WriteLine(e.ToString());
                ShowCreateConfigure();
                mainWindow.IsEnabled = true;
            }
        }

        //Gets the infor for Firmware Update file path
        private string[] GetFileInfo(string fileName)
        {
            // Reads and decodes the file's first line with the Bootloader class's helpers, not the
            // static copies below. It returns six slots: header fields 1 and 2, then the file
            // length in bytes, then header fields 3 to 5.
            Stream fileData = new FileStream(fileName, FileMode.Open, FileAccess.Read);

            string[] info;
            // The first line, including its terminator, must fit in these 64 bytes.
            byte[] dataArray = new byte[64];
            byte[] line0 = new byte[62];
            byte[] line1 = new byte[62];
            fileData.Seek(0, SeekOrigin.Begin);
            int tLength = Bootloader.getNextLine(fileData, dataArray);
            Bootloader.decryptLine(dataArray);
            fileData.Seek(0, SeekOrigin.Begin);
            if (dataArray[0] == 0x25)
            {
                // The copy starts after the leading '%' (0x25) and drops the last two bytes; for
                // example, a line of 20 bytes yields 17 characters. Encoding.Default is the
                // system's ANSI code page.
                string line = System.Text.Encoding.Default.GetString(dataArray, 1, tLength - 1 - 2); //remove char 25 and cr and lf at end
                info = line.Split(',');
                foreach (string s in info)
                {
                    Console.WriteLine(s);
                }
            }
            else
            {
                fileData.Close();
                return null;
            }

            // convert file info into expected format for consistency with earlier code.
            string[] infoConverted = new string[6];
            // A header with fewer than five comma fields yields "N/A" everywhere except the length
            // slot.
            if ((info == null) || (info.Length < 5))
            {
                infoConverted[0] = "N/A";
                infoConverted[1] = "N/A";
                // Slot 2 is always the whole file's byte length, not a header field.
                infoConverted[2] = fileData.Length.ToString();
                infoConverted[3] = "N/A";
                infoConverted[4] = "N/A";
                infoConverted[5] = "N/A";
            }
            else
            {
                infoConverted[0] = info[0];
                infoConverted[1] = info[1];
                infoConverted[2] = fileData.Length.ToString();
                infoConverted[3] = info[2];
                infoConverted[4] = info[3];
                infoConverted[5] = info[4];
            }

            fileData.Close();
            return infoConverted;
        } //End GetFileInfo

        //For Reading the Firmware Update File to get the file path information
        public static byte[] decryptLine(byte[] line)
        {
            // result is never changed, so result % 107 is always 0 and each byte simply becomes
            // line[i] - 16 - i, wrapping modulo 256 through the byte cast. For example, 0x40 at
            // index 2 becomes 0x2E. The array is changed in place and the same array is returned.
            int i;
            int result = 0;
            for (i = 0; i < line.Length; i++)
            {
                line[i] = (byte)(line[i] - 16 - i - (result % 107));
            }
            return line;
        }//End decryptLine

        //For Reading the Firmware Update File to get the file path information
        public static int GetNextLine(System.IO.Stream fileStream, byte[] dataArray)
        {
            // Reads one byte at a time until byte 0x20 is immediately followed by 0x21, and
            // returns the number of bytes stored, including that pair. For example, a pair at
            // indices 9 and 10 returns 11.
            bool fileDone = false;
            int index = 0;

            while (!fileDone)
            {
                // At end of stream, ReadByte's -1 is stored as 0xFF and the loop keeps going, so
                // the pair must appear before dataArray fills up or the indexing throws.
                dataArray[index] = (byte)fileStream.ReadByte();
                // The test starts at index 2, so a pair occupying indices 0 and 1 is not
                // recognised.
                if (index > 1)
                {
                    if ((dataArray[index - 1] == 0x20) && (dataArray[index] == 0x21))
                    {
                        fileDone = true; // cr valid char
                    }
                }
                index++;
            }
            return index;
        }//End GetNextLine

        //Starts the Update Process
        private void startUpdate(int count, string fwVerName, string blVerName, string bluVerName)
        {
            // Expects count 1 or 3 and the file names prepared by updateFirmware, with initialDir
            // already set.
            try
            {
                UpdateControlPro.IsSelected = true;

                UpdateControlPRO = true;

                //busy cursor
                this.Cursor = Cursors.Wait;

                //--------------------------------------
                //Step 1 we need to force the device to enter bootloader mode and wait for it to enumerate again
                //--------------------------------------
                int i2;
                // A device running its application is told to jump to the bootloader. The loop
                // then polls up to 20000 times with a 1 ms sleep, which takes at least about 20
                // seconds, and forces a device rescan on every 250th attempt.
                if (SwiCpx.isConnected())
                {
                    Console.WriteLine("UpdateFirmware: Switching to bootloader mode");

                    //Start the connected device notification
                    SwiCpx.StartBackgroundWorkerThread();

                    SwiCpx.JumpToBootloader();

                    i2 = 0;
                    while (i2++ < 20000)
                    {
                        Console.WriteLine("UpdateFirmware: Switching to bootloader mode - Attempt " + i2);
                        
                        if (SwiCPxBtldr.isDeviceConnected())
                        {
                            break;
                        }
                        if ((i2 % 250) == 0)
                        {
                            SwiCPxBtldr.deviceChange();
                        }
                        Thread.Sleep(1);
                    }
                }

                //--------------------------------------
                //If we failed to jump to bootloader exit
                //--------------------------------------
                if (!SwiCPxBtldr.isDeviceConnected())
                {
                    // This also covers the case where neither mode was connected to begin with.
                    Console.WriteLine("UpdateFirmware: Device did not switch to bootloader mode. Exiting update");

                    lblwarning.Visibility = Visibility.Hidden;
                    bar1.Value = 0;

                    CustomMsg1.Show1((string)Application.Current.Resources["Error_IssueUpdating"], (string)Application.Current.Resources["txt_OK"], this);
                    UpdateControlPRO = false;

                    menu_Firmwarebtn_Click(menu_Firmwarebtn, new RoutedEventArgs());
                    return;
                }

                //--------------------------------------
                //Overall update variables
                //--------------------------------------
                UpdateStep startType = UpdateStep.None;
                string firmwareFileName = null;

                // The callbacks are registered before every flash. Progress reports go to
                // workerThread_ProgressChanged, and completion goes to flashCompleteCallback,
                // which drives the multi-step chain.
                SwiCPxBtldr.setFlashProgressCallback(new Bootloader.ProgressUpdater(workerThread_ProgressChanged));
                SwiCPxBtldr.setFlashCompleteCallback(new Bootloader.FlashComplete(flashCompleteCallback));


                //--------------------------------------
                //Check if device is connected
                //--------------------------------------
                if (!SwiCPxBtldr.isDeviceConnected())
                {
                    // This check is repeated after registering the callbacks and shows a
                    // board-connection message without leaving the page.
                    Console.WriteLine("UpdateFirmware: No devices connected");
                    updateControlProLabel3.Content = " " + (string)Application.Current.Resources["Message_BoardIsNotConnectedProperly"]; 
                    return;
                }

                //--------------------------------------
                //Pick which firmware files we want to update with
                //--------------------------------------
                switch (count)
                {
                    // The three full paths are built with a separator. nextUpdateStep names the
                    // step now being flashed: the progress handler uses it to choose the right
                    // third of the bar, and flashCompleteCallback advances it.
                    case 3:
                        bootloaderUpdaterFileName = initialDir + "\\" + bluVerName;
                        bootloaderFileName = initialDir + "\\" + blVerName;
                        firmwareUpdateFileName = initialDir + "\\" + fwVerName;

                        firmwareFileName = bootloaderUpdaterFileName;

                        nextUpdateStep = UpdateStep.BootloaderUpdater;
                        startType = UpdateStep.BootloaderUpdater;
                        NumberOfUpdates = 3;
                        break;
                    case 1:
                        // There is no separator here, so initialDir must end in a backslash. A
                        // nextUpdateStep of None makes completion finish straight away.
                        firmwareUpdateFileName = initialDir +  fwVerName;

                        firmwareFileName = firmwareUpdateFileName;

                        nextUpdateStep = UpdateStep.None;
                        startType = UpdateStep.Firmware;
                        NumberOfUpdates = 1;
                        break;
                    case 2:
                    default:
                        // Any other count flashes nothing.
                        NumberOfUpdates = 1;
                        return;
                }

                //--------------------------------------
                //Start our update process
                //--------------------------------------
                Console.WriteLine("Starting overall update process");
                mainWindow.IsEnabled = false;
                // Calls the overload that takes a step, which starts the first flash.
                startUpdate(startType);
            }
            catch (Exception e)
            {
                CustomMsg1.Show1((string)Application.Current.Resources["Error_IssueUpdating"], (string)Application.Current.Resources["txt_OK"], this);
                WriteToLog("Error Updating: " + e.ToString());
                Console.WriteLine(e.ToString());
                ShowCreateConfigure();
                mainWindow.IsEnabled = true;
            }
        }

        //--------------------------------------
        // Callback from swiCPxDotNet called on flash completion
        //--------------------------------------
        private void flashCompleteCallback()
        {
            // Runs once at the end of each flash. In a three-step run, the first call moves to
            // Bootloader, the second to Firmware, and the third to None, which also runs the
            // finishing block below in the same call. A single flash starts at None, so it skips
            // straight to that block.
            Console.WriteLine("FlashCompletedCallback: Flash complete.");
            if (nextUpdateStep != UpdateStep.None)
            {
                switch (nextUpdateStep)
                {
                    case UpdateStep.BootloaderUpdater:
                        Console.WriteLine("FlashCompletedCallback: Changed to bootloader step");
                        nextUpdateStep = UpdateStep.Bootloader;
                        // The next step is not started here; the timer's tick starts it, after a
                        // device rescan.
                        startNextUpdateTimer.Enabled = true;
                        break;
                    case UpdateStep.Bootloader: 
                        Console.WriteLine("FlashCompletedCallback: Changed to firmware step");
                        nextUpdateStep = UpdateStep.Firmware;
                        startNextUpdateTimer.Enabled = true;
                        break;
                    case UpdateStep.Firmware:
                    default:
                        Console.WriteLine("FlashCompletedCallback: Changed to none step");
                        updateControlProLabel3.Content = (string)Application.Current.Resources["txt_Done"];
                        UpdateControlPRO = false;
                        UpdateCancelorComplete = true;
                        nextUpdateStep = UpdateStep.None;
                        break;
                }
            }

            // flashCompletedResult is checked only here, so intermediate steps move on whatever
            // their result was.
            if (nextUpdateStep == UpdateStep.None)
            {
              updateControlProLabel3.Content = (string)Application.Current.Resources["txt_Done"];
                if (flashCompletedResult)
                {
                    SetRecoveryMode(false);
                    UpdateControlPRO = false;
                    UpdateCancelorComplete = true;
                    ShowCreateConfigure();
                }
                else
                {
                    CustomMsg1.Show1((string)Application.Current.Resources["Error_IssueUpdating"], (string)Application.Current.Resources["txt_OK"], this);
                    MainMenuClick("menu_Firmwarebtn");
                    UpdateControlPRO = false;
                    UpdateCancelorComplete = true;
                }
            }
        }

        //--------------------------------------
        // Timer used to start a partial update
        //--------------------------------------
        void startNextUpdateTimer_Tick(object sender, EventArgs e)
        {
            // The rescan comes first so the bootloader device is found again after the previous
            // flash. Disabling the timer makes each enable fire one step only.
            SwiCPxBtldr.deviceChange();
            startUpdate(nextUpdateStep);
            startNextUpdateTimer.Enabled = false;
        }


        //First determine which step of the update process we are at and then start the next step
        private void startUpdate(UpdateStep type)
        {
            // Matches the step to its progress label and file. None, or an unknown step, does
            // nothing.
            string updateFile = null;

            switch (type)
            {
                case UpdateStep.None:
                default:
                    return;

                case UpdateStep.BootloaderUpdater:
                    fileToUpdate = (string)Application.Current.Resources["txt_Update_bootloader_1of3"];
                    updateFile = bootloaderUpdaterFileName;
                    Console.WriteLine("startUpdate: bootloader updater update");
                    break;

                case UpdateStep.Bootloader:
                    fileToUpdate = (string)Application.Current.Resources["txt_Update_bootloader_2of3"];
                    updateFile = bootloaderFileName;
                    Console.WriteLine("startUpdate: bootloader update");
                    break;

                case UpdateStep.Firmware:
                    // Within the three-step chain, the firmware is labelled as the third of three.
                    if (NumberOfUpdates == 3)
                    {
                        fileToUpdate = (string)Application.Current.Resources["txt_Update_bootloader_3of3"];
                    }
                    else
                    {
                        fileToUpdate = (string)Application.Current.Resources["txt_Update_firmware_1of1"];
                    }
                    updateFile = firmwareUpdateFileName;
                    Console.WriteLine("startUpdate: firmware update");
                    break;

            }

            // File.Exists returns false for a null or empty path, so a step whose file name was
            // never set also ends here. The chain then stops without changing nextUpdateStep, and
            // the update is over: the window and cursor are given back.
            if (!File.Exists(updateFile))
            {
                Console.WriteLine("startUpdate: filename null");
                CustomMsg1.Show1((string)Application.Current.Resources["Error_filenotfound"], (string)Application.Current.Resources["txt_OK"], this);
                UpdateControlPRO = false;
                mainWindow.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
                return;
            }

            // The flash proceeds through the bootloader library; its results come back through the
            // callbacks registered in startUpdate.
            SwiCPxBtldr.updateDevice(updateFile, true);
        }

        //For updating the Firmware progress bar
        public void workerThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            // UserState is a byte array. Byte 0 indexes pBarList to choose which bar becomes bar1,
            // and byte 1 set to 0 lets the status label change. A negative percentage marks the
            // step as failed.
            byte[] userState = (byte[])e.UserState;
            bar1 = pBarList[userState[0]];

            if (e.ProgressPercentage < 0)
            {
                updateControlProLabel3.Content = (string)Application.Current.Resources["txt_Failed"];
            }
            else
            {
                if (NumberOfUpdates == 3)
                {
                    // The division is done in integers before widening to double; for example, 50
                    // gives 16, so the bootloader step shows 49. Each step fills its own third
                    // (0–33, 33–66, 66–100) and jumps to the boundary when it reaches 100.
                    double newProgressPercenetage = e.ProgressPercentage / 3;
                    switch (nextUpdateStep)
                    {
                        case UpdateStep.BootloaderUpdater:
                            if (e.ProgressPercentage == 100)
                            {
                                bar1.Value = 33;
                            }
                            else
                            {
                                bar1.Value = newProgressPercenetage;
                            }
                            break;

                        case UpdateStep.Bootloader:
                            if (e.ProgressPercentage == 100)
                            {
                                bar1.Value = 66;
                            }
                            else
                            {
                                bar1.Value = newProgressPercenetage + 33;
                            }
                            break;

                        case UpdateStep.Firmware:
                        default:
                            if (e.ProgressPercentage == 100)
                            {
                                bar1.Value = 100;
                            }
                            else
                            {
                                bar1.Value = newProgressPercenetage + 66;
                            }
                            break;
                    }
                }
                else
                {
                    bar1.Value = e.ProgressPercentage;
                }

                // The label reads like "<fileToUpdate>  42%". At 100 it switches to the wait text
                // and restores the arrow cursor.
                if (userState[1] == 0)
                {
                    if (e.ProgressPercentage == 100)
                    {
                        updateControlProLabel3.Content = (string)Application.Current.Resources["txt_PleaseWait"];
                        this.Cursor = Cursors.Arrow;
                    }

                    else
                    {
                        updateControlProLabel3.Content = fileToUpdate + "  " + e.ProgressPercentage + "%";
                    }

                }
            }
        }

        #endregion

        #region Veh Config Dropbox Background Updates

        //-------------------------------------------------------------------------------------------------
        // Load the radio replacement parts list from the server into its ComboBox.
        //-------------------------------------------------------------------------------------------------
        private void cb_RadioReplacement_Load()
        {
            // The list is not loaded for Dordevia or for Device2.
            if (isDordevia || (deviceProgramming == (string)Application.Current.Resources["Device2"] || currentDeviceName == (string)Application.Current.Resources["Device2"]))
                return;

            // Each call also appends a select-language prompt to the language combobox's Items.
            List<ComboboxItem> list = new List<ComboboxItem>();
            try
            {

                //Add a select language option
                cb_aboutLanguage.Items.Add(new ComboboxItem()
                {
                    Text = (string)Application.Current.Resources["language_Select"],
                    Value = ""
                });

                string s;
                using (WebClient wb = new WebClient())
                    s = wb.DownloadString(globalWebPage + "radioreplacementparts&language=" + AppLanguage);

                if (!string.IsNullOrWhiteSpace(s))
                {
                    var javaScriptSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // The expected shape is
                    // {"radioreplacement_parts":[{"partname":…,"nid_swconfig":…},…]} with string
                    // values. A missing key, or values that are not strings, throw and end in the
                    // no-connection message with an empty list.
                    var dictionary = javaScriptSerializer.Deserialize<Dictionary<String, List<Dictionary<String, String>>>>(s);

                    var list1 = dictionary["radioreplacement_parts"];

                    foreach (Dictionary<String, String> item in list1)
                    {
                        list.Add(new ComboboxItem() { Text = item["partname"], Value = item["nid_swconfig"] });
                    }
                }

            }
            catch (Exception ex)
            {
                //Show error message that they don't have internet connection
                CustomMsg1.Show1((string)Application.Current.Resources["Error_InternetNA"], (string)Application.Current.Resources["txt_OK"], this);

                list = new List<ComboboxItem>();
                //Write to Log & Console
                Console.WriteLine(ex.Message);
            }

            //Now add devices in
            list.Insert(0, new ComboboxItem()
            {
                Text = (string)Application.Current.Resources["txt_SelectRadioReplacement"],
                Value = ""
            });
            // The final order is: the prompt (empty Value), then None (whose Value is the txt_None
            // text), then the server's parts.
            list.Insert(1, new ComboboxItem()
            {
                Text = (string)Application.Current.Resources["txt_None"],
                Value = (string)Application.Current.Resources["txt_None"]
            });

            //add everything in to field
            cb_RadioReplacementPart.ItemsSource = list;

            // Index 0 is the prompt, so nothing is selected for the user.
            cb_RadioReplacementPart.SelectedIndex = 0;

        } //End cb_RadioReplacement_Load

        /// <summary>
        /// Places the vehicle selectors by top margin. Device1 without Dordevia gets the
        /// replacement-part selector at 116 and pushes the rest down. Dordevia adds Mark at 251 and
        /// moves Option to 294.
        /// </summary>
        private void setConfig_Default()
        {
            // Every margin starts at zero, so any selector not placed by a branch below, such as
            // the hidden ones, ends up at Thickness(0).
            Thickness MakeThickness, ModelThickness, YearThickness, MarkThickness, OptionThickness, RadioThickness, RadioReplacementThickness;
            MakeThickness = ModelThickness = YearThickness = MarkThickness = OptionThickness = RadioThickness = RadioReplacementThickness = new Thickness(0);

            // Device1 is recognised by either the product label or currentDeviceName. Dordevia
            // always takes the else branch.
            if (!(isDordevia) && (getProductLabel() == (string)Application.Current.Resources["Device1"] || currentDeviceName == (string)Application.Current.Resources["Device1"]))
            {
                // Igo device not dordevia
                configRectangleOR2.Visibility = Visibility.Visible;
                lblOrVehSelection.Visibility = Visibility.Visible;
                configRectangleOR1.Visibility = Visibility.Visible;
                cb_RadioReplacementPart.Visibility = Visibility.Visible;
                // In this layout the replacement-part selector takes the top spot and the vehicle
                // selectors start lower, at 175, 40 px apart.
                RadioReplacementThickness = new Thickness(86, 116, 0, 0);
                MakeThickness = new Thickness(86, 175, 0, 0);
                ModelThickness = new Thickness(86, 215, 0, 0);
                YearThickness = new Thickness(86, 255, 0, 0);
                OptionThickness = new Thickness(86, 295, 0, 0);
                RadioThickness = new Thickness(86, 400, 0, 0);
            }
            else
            {
                // non Igo device or Dordevia
                configRectangleOR2.Visibility = Visibility.Collapsed;
                lblOrVehSelection.Visibility = Visibility.Collapsed;
                configRectangleOR1.Visibility = Visibility.Collapsed;
                cb_RadioReplacementPart.Visibility = Visibility.Collapsed;
                // Make takes the top slot at 116; Model, Year and Option follow at roughly 45 px
                // steps.
                MakeThickness = new Thickness(86, 116, 0, 0);
                ModelThickness = new Thickness(86, 159, 0, 0);
                YearThickness = new Thickness(86, 205, 0, 0);
                OptionThickness = new Thickness(86, 251, 0, 0);
                RadioThickness = new Thickness(86, 400, 0, 0);
            }
            if (!isDordevia)
            {
                cb_Mark.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Dordevia
                cb_RadioReplacementPart.Visibility = Visibility.Collapsed;
                // Dordevia hides the replacement-part selector even for Device1.
                cb_Mark.Visibility = Visibility.Visible;
                // With Dordevia the column becomes Make 116, Model 159, Year 205, Mark 251, Option
                // 294.
                MarkThickness = new Thickness(86, 251, 0, 0);
                OptionThickness = new Thickness(86, 294, 0, 0);
            }

            // Margins are applied to hidden selectors too, so switching visibility later keeps the
            // last layout.
            cb_RadioReplacementPart.Margin = RadioReplacementThickness;
            cb_Make.Margin = MakeThickness;
            cb_Model.Margin = ModelThickness;
            cb_Year.Margin = YearThickness;
            cb_Mark.Margin = MarkThickness;
            cb_Option.Margin = OptionThickness;
            cb_Radio.Margin = RadioThickness;
        }//End setConfig_Default

        //-------------------------------------------------------------------------------------------------
        // Start the AL Vehicle Configuration page with the Mark ComboBox which currently doesn't have any data.
        // Mark is only visible on the radio install parts and in an internal vehicle selection.
        // This data will be loaded once the Vehicle Configuration pages are loaded
        //-------------------------------------------------------------------------------------------------
        private void cb_Make_Load()
        {
            //get a temp list
            List<String> list = new List<String>();

            // Each dropdown first gets a single prompt item, so it shows a caption before any data
            // arrives.
            list.Add((string)Application.Current.Resources["txt_Make"]);

            //add everything in to field
            cb_Make.ItemsSource = list;
            cb_Make.SelectedIndex = 0;

            //get a temp list
            list = new List<String>();
            list.Add((string)Application.Current.Resources["txt_Model"]);
            cb_Model.ItemsSource = list;
            cb_Model.SelectedIndex = 0;

            //get a temp list
            list = new List<String>();
            list.Add((string)Application.Current.Resources["txt_Year"]);
            cb_Year.ItemsSource = list;
            cb_Year.SelectedIndex = 0;


            //get a temp list
            if (isDordevia)
            {
                list = new List<String>();
                list.Add((string)Application.Current.Resources["txt_Mark"]);
                cb_Mark.ItemsSource = list;
                cb_Mark.SelectedIndex = 0;
            }

            list = new List<String>();
            list.Add((string)Application.Current.Resources["txt_Option"]);
            cb_Option.ItemsSource = list;
            cb_Option.SelectedIndex = 0;

            //Used to disable the Make, Model, Year, Option dropdowns if there's an issue getting the webCarData json files
            cb_Option.IsEnabled = cb_Mark.IsEnabled = cb_Year.IsEnabled = cb_Model.IsEnabled = false;

            //find out if we need to load the data, or if we already have it.
            if (!string.IsNullOrWhiteSpace(webCarData))
            {
                // webCarData is car data already held as a JSON string: {"cars":[{"make":…},…]}.
                // Only the makes are read here.
                try
                {
                    var javaScriptSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    var dictionary = javaScriptSerializer.Deserialize<Dictionary<String, List<Dictionary<String, String>>>>(webCarData);

                    var list2 = dictionary["cars"];

                    List<String> tempMakeList = new List<string>();
                    //Loops through all the lists in the resulting array
                    foreach (Dictionary<String, String> item in list2)
                    {
                        // Duplicate makes are skipped and the result is sorted; for example, B, A,
                        // B gives [prompt, A, B].
                        if (!tempMakeList.Contains(item["make"])) //Checks to see if we already added the manufacturer before, if not add it
                            tempMakeList.Add(item["make"]);
                    }
                    tempMakeList.Sort();

                    tempMakeList.Insert(0, (string)Application.Current.Resources["txt_Make"]);

                    cb_Make.ItemsSource = tempMakeList;
                    cb_Make.SelectedIndex = 0;

                    // The radio dropdown is filled only when the car data was parsed.
                    cb_Radio_Load(); //load the Radio Configure drop box

                }
                catch (Exception)
                {
                    // A parse error or a missing "make" key leaves Make with only its prompt, and
                    // the other dropdowns stay disabled.
                    MessageBox.Show((string)Application.Current.Resources["Warning_ServerNotAvailable"]);
                }
            }
            else
                MessageBox.Show((string)Application.Current.Resources["Warning_ServerNotAvailable"]);


            // Saved choices are replayed in dropdown order, each followed by the same handler a
            // user pick triggers, before the next one is set. Values that are empty or contain the
            // txt_Select text are skipped.
            if (!string.IsNullOrEmpty(make1) && !(make1.Contains((string)Application.Current.Resources["txt_Select"])))
            {
                cb_Make.SelectedValue = make1;
                selectionChange_VehConfigDropDown("cb_Make");
            }
            if (!string.IsNullOrEmpty(model1) && !(model1.Contains((string)Application.Current.Resources["txt_Select"])))
            {
                cb_Model.SelectedValue = model1;
                selectionChange_VehConfigDropDown("cb_Model");

            }
            if (!string.IsNullOrEmpty(year1) && !(year1.Contains((string)Application.Current.Resources["txt_Select"])))
            {
                cb_Year.SelectedValue = year1;
                selectionChange_VehConfigDropDown("cb_Year");
            }
            if (!string.IsNullOrEmpty(mark1) && !(mark1.Contains((string)Application.Current.Resources["txt_Select"])))
            {
                cb_Mark.SelectedValue = mark1;
                selectionChange_VehConfigDropDown("cb_Mark");
            }
            if (!string.IsNullOrEmpty(option1) && !(option1.Contains((string)Application.Current.Resources["txt_Select"])))
            {
                cb_Option.SelectedValue = option1;
                selectionChange_VehConfigDropDown("cb_Option");
            }
            if (!string.IsNullOrEmpty(radiomake1) && !(radiomake1.Contains((string)Application.Current.Resources["txt_Select"])))
            {
                cb_Radio.SelectedValue = radiomake1;
                selectionChange_VehConfigDropDown("cb_Radio");
            }
        }//End cb_Make_Load

        /// <summary>
        /// The IsDropDownOpen guard means the SelectedValue assignments in cb_Make_Load do not run
        /// the handler a second time. It also means a change made while the list is closed is
        /// ignored.
        /// </summary>
        private void cb_RadioReplacementPart_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exit if this event was not invoked by user selection.
            if (!cb_RadioReplacementPart.IsDropDownOpen) return;

            selectionChange_VehConfigDropDown("cb_RadioReplacementPart");
        }

        /// <summary>
        /// Same guard as the replacement-part handler: only a change made with the list open is
        /// forwarded.
        /// </summary>
        private void cb_Radio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exit if this event was not invoked by user selection.
            if (!cb_Radio.IsDropDownOpen) return;

            selectionChange_VehConfigDropDown("cb_Radio");
        }

        /// <summary>
        /// Same guard: cb_Make_Load already calls the shared handler directly after setting Model.
        /// </summary>
        private void cb_Model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exit if this event was not invoked by user selection.
            if (!cb_Model.IsDropDownOpen) return;

            selectionChange_VehConfigDropDown("cb_Model");

        }
        #endregion
    }
}
