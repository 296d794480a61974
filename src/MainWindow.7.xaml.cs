/*
 * Runs the support and configuration submenu buttons of the main window and the firmware update
 * download flow. Submenu clicks reset the button artwork for the current themeColor and then
 * choose an action by comparing the clicked button's caption with localized resource strings, so
 * one button can do different things depending on which menu last labeled it. Web panes stay
 * hidden behind a loading ellipse until their Navigated handler reveals them. Firmware and config
 * folders come from one-line text files under Resources in the working directory. checkForUpdate
 * asks a web endpoint which firmware, bootloader and bootloader-updater files the device needs,
 * downloads the missing ones, records their names in the executable's appSettings, writes a dated
 * pointer file and then prompts the user or hands off to updateFirmware, sharing state through
 * fields such as result, result_FW, result_BL, result_BLUB and UpdateNext.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Web.Script.Serialization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Media;
using System.Drawing.Imaging;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Threading;
using SwiProLib;
using System.Windows.Navigation;
using System.ServiceProcess;
using System.Windows.Shapes;
using System.Security.Cryptography;

namespace ControlPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        #region Buttons on Menu
        //Support Btn
        private void wiringDiagramClick()
        {
            // The converter turns ARGB hex strings into brushes; "#FFFFFFFF" is fully opaque
            // white, used below for the text of the visible submenu buttons.
            System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();

            menu_Supportbtn.Background = (ImageBrush)FillBackground("Resources\\" + themeColor + "\\tech-icon-hover.png");
            menu_Configbtn.Background = (ImageBrush)FillBackground("Resources\\" + themeColor + "\\config-icon.png");

            //New button icon and text

            button11.Content = " " + (string)Application.Current.Resources["btn_Support_SubmitSupportTicket"];
            // Captions get a leading space because the click handlers compare Content against " "
            // plus the same resource string. Changing the prefix here without changing it there
            // would stop the matching branch from running.
            button14.Content = " " + (string)Application.Current.Resources["btn_Support_ProductVideos"];
            button13.Content = " " + (string)Application.Current.Resources["btn_Support_ProductUserManuals"];

            // This layout shows button14, button15 and barRectangle5 and hides button12 and
            // button13 for the support menu.
            button12.Visibility = Visibility.Hidden;
            button13.Visibility = Visibility.Hidden;
            button14.Visibility = Visibility.Visible;
            button15.Visibility = Visibility.Visible;
            barRectangle5.Visibility = Visibility.Visible;

            // Opacity, IsEnabled and white text are restored together, so these buttons appear at
            // full strength and accept clicks whatever state was set on them before.
            button12.Opacity = 1;
            button13.Opacity = 1;
            button14.Opacity = 1;

            button12.IsEnabled = true;
            button13.IsEnabled = true;
            button14.IsEnabled = true;

            button12.Foreground = (SolidColorBrush)bc.ConvertFrom("#FFFFFFFF");
            button14.Foreground = (SolidColorBrush)bc.ConvertFrom("#FFFFFFFF");
        }

        #endregion

        #region Buttons of Menu Buttons

        //New button events
        //Manual Mode Button
        private void button13_Click(object sender, RoutedEventArgs e)
        {
            // The submenu backgrounds are reset first, and only then does the clicked button get
            // the hover background. This way only one submenu button looks selected at a time.
            InitialButton11to16Color(themeColor);
            button13.Background = (ImageBrush)FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");

            System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();

            // Each caption comes from a different resource string, so a given caption matches at
            // most one of the three independent if blocks in this handler.
            if (button13.Content.ToString() == " " + (string)Application.Current.Resources["btn_Config_ManualMode"])
            {
                // Both menu groups are reset before the config icon and this button are
                // highlighted again. The Manual Mode tab is selected only after Button1Press and
                // ManualMode have run.
                InitailButton1to4Color(themeColor);
                InitialButton11to16Color(themeColor);
                menu_Configbtn.Background = (ImageBrush)FillBackground("Resources\\" + themeColor + "\\config-icon-hover.png");
                button13.Background = (ImageBrush)FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");

                Button1Press();  
                ManualMode();
                WriteToLog("Manual Mode screen is selected.");
                ManualProgMode.IsSelected = true;
            }
            //Set firmware file location button script
            if (button13.Content.ToString() == " " + (string)Application.Current.Resources["btn_Options_SetFirmwareFileLocation"])
            {
                WriteToLog("Set Firmware File Location screen is selected.");
                // The chosen folder is saved as a single line in
                // Resources\<getProductLabel()>_firmwarepath.txt under the working directory, and
                // getFirmwareDirectory reads that file back. The working directory is captured
                // before the dialog opens.
                string pwd = Directory.GetCurrentDirectory();
                System.Windows.Forms.FolderBrowserDialog FirmwareFile = new System.Windows.Forms.FolderBrowserDialog();
                // The dialog starts in the same default <working dir>\Firmware folder that
                // getFirmwareDirectory falls back to when no path has been saved.
                FirmwareFile.SelectedPath = Directory.GetCurrentDirectory() + "\\Firmware";
                System.Windows.Forms.DialogResult result = FirmwareFile.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    string defaultFirmwareFilePath = FirmwareFile.SelectedPath;
                    // The StreamWriter constructor that takes a path overwrites an existing file,
                    // so only the most recently chosen folder is kept for each product label. The
                    // Resources folder must already exist.
                    StreamWriter writer = new StreamWriter(pwd + "\\Resources\\" + getProductLabel() + "_firmwarepath.txt");
                    writer.WriteLine(defaultFirmwareFilePath);
                    writer.Close();
                    // The confirmation appears only after an OK result. Cancelling the dialog
                    // writes nothing and shows nothing.
                    CustomMsg1.Show1((string)Application.Current.Resources["Message_defFirmwareLocationSet"], (string)Application.Current.Resources["txt_OK"], this);
                }
            }
            //Product User Manuals Button
            if (button13.Content.ToString() == " " + (string)Application.Current.Resources["btn_Support_ProductUserManuals"])
            {
                WriteToLog("Product User Manual Screen is Selected.");
                // Connectivity is probed against the techdocs page before the tab changes. If the
                // probe fails, the error message is shown and the current tab stays selected.
                if (CheckForInternetConnection(globalWebPage + "techdocs"))
                {
                    ProductUserManual.IsSelected = true;

                    //show searching label while it searches for link
                    ellipse5.Visibility = Visibility.Visible;
                    // The browser stays hidden while the visible ellipse acts as a searching
                    // indicator, until userManualWeb_Navigated swaps the two.
                    userManualWeb.Visibility = Visibility.Hidden;
                    string newest = globalWebPage + "techdocs&language=" + AppLanguage;
                    // The URL is built by plain string concatenation, so globalWebPage must end
                    // exactly where "techdocs&language=<AppLanguage>" can be appended.
                    userManualWeb.Navigate(globalWebPage + "techdocs&language=" + AppLanguage);
                    // Attached once: the removal undoes the attachment of an earlier click.
                    userManualWeb.Navigated -= new NavigatedEventHandler(userManualWeb_Navigated);
                    userManualWeb.Navigated += new NavigatedEventHandler(userManualWeb_Navigated);
                }
                else
                    CustomMsg1.Show1((string)Application.Current.Resources["Error_InternetNA"], (string)Application.Current.Resources["txt_OK"], this);
            }
        }

        //Search web navigation event handler
        private void SearchWeb_Navigated(object sender, NavigationEventArgs e)
        {
            // This is the same loading-indicator swap as the user manual pane: ellipse2 hides and
            // the SearchWeb browser appears once a page has loaded.
            ellipse2.Visibility = Visibility.Hidden;
            SearchWeb.Visibility = Visibility.Visible;
        }

        private void button14_Click(object sender, RoutedEventArgs e)
        {
            InitialButton11to16Color(themeColor);
            // The same reset-then-highlight order as button13 is used here, so button14 ends up as
            // the only selected submenu button.
            button14.Background = (ImageBrush)FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");
            //////Manual Mode...Learning Screen
            if (button14.Content.ToString() == " " + (string)Application.Current.Resources["btn_Config_ManualMode"])
            {
                // Unlike the Manual Mode branch of button13, this branch calls only ManualMode. It
                // does not call Button1Press, reset the main menu or select the ManualProgMode
                // tab.
                WriteToLog("Manual Mode.....Learning Screen is selected.");
                ManualMode();
            }
            // The branches are independent ifs keyed on the caption, so the recovery branch runs
            // only when button14 carries the recovery caption resource.
            if (button14.Content.ToString() == " " + (string)Application.Current.Resources["btn_Support_RecoveryMode"])
            {
                WriteToLog("Entering Recovery Mode");
                // This is the entry point into the recovery page flow.
                ShowDeviceRecoveryPage();
            }
        }

        //Wiring web navigation event handler
        private void WiringWeb_Navigated(object sender, NavigationEventArgs e)
        {
            // ellipse3 is the loading indicator for the wiring pane and is hidden once navigation
            // completes.
            ellipse3.Visibility = Visibility.Hidden;
            WiringWeb.Visibility = Visibility.Visible;
        }

        private void changeSubMenuTextColor()
        {
            // Resets the text of button11 to button15 to opaque white. Button backgrounds are left
            // unchanged.
            System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
            //New button colors
            button11.Foreground = (SolidColorBrush)bc.ConvertFrom("#FFFFFFFF");
            button12.Foreground = (SolidColorBrush)bc.ConvertFrom("#FFFFFFFF");
            button13.Foreground = (SolidColorBrush)bc.ConvertFrom("#FFFFFFFF");
            button14.Foreground = (SolidColorBrush)bc.ConvertFrom("#FFFFFFFF");
            button15.Foreground = (SolidColorBrush)bc.ConvertFrom("#FFFFFFFF");
        }

        private void button15_Click(object sender, RoutedEventArgs e)
        {
            InitialButton11to16Color(themeColor);
            // This handler only restyles button15 as selected and does not run any action.
            button15.Background = (ImageBrush)FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");
        }

        //Video web navigation event handler
        private void videoWeb_Navigated(object sender, NavigationEventArgs e)
        {
            // The video pane has no loading ellipse to hide. It is simply made visible when
            // navigation completes.
            videoWeb.Visibility = Visibility.Visible;
        }

        //user manual web navigation event handler
        private void userManualWeb_Navigated(object sender, NavigationEventArgs e)
        {
            // ellipse5 was shown by the Product User Manuals branch of button13_Click, and the
            // browser was hidden there until this point.
            ellipse5.Visibility = Visibility.Hidden;
            userManualWeb.Visibility = Visibility.Visible;
        }

        #endregion

        #region Firmware/Bootlaoder Download, Update, Other Methods

        // This method returns the Firmware Directory Path from executing Directory
        //there shouldnt be any slashes at the end of the path but a double slash at the end is ok, it seems to be because we need to escape slash with slash \\
        public string getFirmwareDirectory()
        {
            // Resolves the firmware root in three steps: the first line of the product's
            // firmwarepath.txt, then the <working dir>\Firmware fallback, then trimming a trailing
            // \Files segment. For example, a saved "D:\Data\Firmware\Files\" contains
            // "\firmware\files" when lowercased, so the path is cut at the last "\files" and
            // "D:\Data\Firmware" is returned.
            string pwd = Directory.GetCurrentDirectory();
            string firmwarePath = "";

            //if the txt file exists read the path from it
            if (File.Exists(pwd + "\\Resources\\" + getProductLabel() + "_firmwarepath.txt"))
            {
                StreamReader writer = new StreamReader(pwd + "\\Resources\\" + getProductLabel() + "_firmwarepath.txt");
                // Only the first line is read. ReadLine returns null for an empty file, which the
                // IsNullOrEmpty check below treats the same as a missing file.
                firmwarePath = writer.ReadLine();
                writer.Close();
            }
            //this is added here to help customers that dont know the path to the txt file or dont know how to change the path 
            //we should be close to a valid path to the firmware directory
            if (string.IsNullOrEmpty(firmwarePath)) firmwarePath = Directory.GetCurrentDirectory() + "\\Firmware";

            //this check is to clean the path so the application dosent fail due to users changing the location of the file for preferance 
            if (firmwarePath.ToLower().Contains("\\firmware\\files"))
            {
                // The index is found in the lowercased copy but applied to the original string, so
                // the match ignores case while the returned path keeps its original casing.
                int firmareFilesIndex = firmwarePath.ToLower().LastIndexOf("\\files");
                firmwarePath = firmwarePath.Substring(0, firmareFilesIndex);
            }


            // The fallback path has no trailing backslash. Callers append "\\<segment>"
            // themselves.
            return firmwarePath;
        }

        public string getConfigDirectory()
        {
            // The config folder is stored in Resources\configpath.txt. Once written, that saved
            // path is used on later calls even if the firmware folder changes afterwards.
            string pwd = Directory.GetCurrentDirectory();
            string configPath = "";
            //if the txt file exists read the path from it
            if (File.Exists(pwd + "\\Resources\\configpath.txt"))
            {
                StreamReader writer = new StreamReader(pwd + "\\Resources\\configpath.txt");
                configPath = writer.ReadLine();
                writer.Close();
            }
            // ReadLine yields null on an empty file and "" on a blank first line, so both values
            // count as "not set".
            if (configPath == "" || configPath == null)
            {
                // With nothing saved and a working dir of C:\App, getFirmwareDirectory returns
                // C:\App\Firmware. The config path then becomes C:\App\Firmware\Configs, which is
                // written to configpath.txt and created as a folder.
                configPath = getFirmwareDirectory() + "\\Configs";
                // File.Create makes or truncates the file and is closed at once. The writer opened
                // with append false then replaces the content. File.Create does not create
                // folders, so Resources must already exist.
                File.Create(pwd + "\\Resources\\configpath.txt").Close();
                StreamWriter writer = new StreamWriter(pwd + "\\Resources\\configpath.txt", false);
                writer.WriteLine(configPath);
                writer.Close();
            }

            //this assures there is always a valid place to save config files
            if (!Directory.Exists(configPath))
                Directory.CreateDirectory(configPath);
            // The folder is created if it is missing, so the returned path always names an
            // existing directory.
            return configPath;
        }

        //Use overrid to make alert comeup or not for Checkforupdate.--from syncforupdate
        public string checkForUpdate(Boolean alertOverRide = false, Boolean waitToRunUpdate = false)
        {
            // Returns null when no update is needed or after any prompt is answered, and "" when
            // no device is found or the server cannot be reached. It returns the pointer file path
            // when files were prepared and no prompt was shown, as when alertOverRide is true.
            // Passing true for waitToRunUpdate defers running the update by setting UpdateNext
            // instead of calling updateFirmware(0).
            mainWindow.IsEnabled = true;
            // UpdateNext is cleared on every call, so a Yes answer from an earlier run does not
            // carry into this one.
            UpdateNext = false;
            // The label is cleared here and set only on the no-update path, so an old "up to date"
            // message does not remain after a failed check.
            lbl_CheckForUpdate.Content = "";
            string FirmwareDownload = null;
            string BootlaoderDownload = null;
            string Bootloader_UpdaterDownload = null;
            string directory = null;
            string deviceVersion = null;
            string webVersion = null;
            string BL = "none";
            string BU = "none";
            string FM = "none";
            string device = null;
            string[] btVersionList = null;
            string fmFileName = null;
            string btldrFilename = null;
            string btldrUpdFileName = null;
            string release = null;
            string firmwareDir = null;
            string csv = null;
            string fmDownloadUrl = null;
            string btldrDownloadUrl = null;
            string btldrUpdDownloadUrl = null;
            StreamWriter writer = null;
            string MasterFirmwareDirectory = "";
            string defTxt = "";
            string selectedSetup = "";
            // appSettings is the read view used to compare stored file names. config and settings
            // are a separate writable copy: after config.Save, RefreshSection makes
            // ConfigurationManager.AppSettings reread the saved values.
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            // Today's date is formatted as month/day/year with the slashes replaced by
            // underscores, so it can be used in the pointer file name.
            String newTime = DateTime.Now.ToString("M/d/yyyy").Replace('/', '_');
            string productDir = "";
            bool updateFWOnly = false;
            string firmwareFilesLocation = "";
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            KeyValueConfigurationCollection settings = config.AppSettings.Settings;
            bool deviceConnected = false;
            // Exceptions from any step inside this try, such as missing JSON keys, bad names or IO
            // errors, fall through to the single catch at the end.
            string startUpCp2Version = "";
            try
            {

                //check for correct firmware versions
                if (SwiCpx.isConnected())//if true device is a 3/2 device
                {
                    // StartBackgroundWorkerThread is called before each of the three SwiCpx
                    // queries: version, bootloader versions, then product name.
                    SwiCpx.StartBackgroundWorkerThread();
                    deviceVersion = SwiCpx.getProductVersion();
                    SwiCpx.StartBackgroundWorkerThread();
                    btVersionList = SwiCpx.getBootloaderVersions();
                    SwiCpx.StartBackgroundWorkerThread();
                    device = SwiCpx.getProductName();
                    // currentDeviceName is a shared field, updated as soon as the name is known.
                    currentDeviceName = device;
                    deviceConnected = true;
                }
                else if (SwiCPxBtldr.isDeviceConnected())//else 5 device in bootloader mode
                {
                    deviceVersion = "1";//the 3/2 reads its own version to be 1.0, so we will make proper comparison also by reading our version as 1.0 
                    SwiCPxBtldr.StartBackgroundWorkerThread();
                    // When the bootloader reports "None", the name is taken from the
                    // connected-device label with its suffix removed. For example, "Name
                    // (Recovery)" becomes "Name".
                    device = SwiCPxBtldr.getProductName();
                    if (device == "None")
                    {
                        device = lbldevConnected.Text.Replace(" (Recovery)", "");
                    }
                    currentDeviceName = device;
                    SwiCPxBtldr.StartBackgroundWorkerThread();
                    btVersionList = SwiCPxBtldr.getBootloaderVersions();
                    deviceConnected = true;
                }
                else if (RecoveryModeActive) //recovery mode
                {
                    // In recovery there is no live device to query. The name comes from the
                    // product label, and a one-entry bootloader list {"0"} ensures
                    // btVersionList[0] exists for the URL below.
                    device = getProductLabel().Replace(" (Recovery)", "");
                    string[] btList = { "0" };
                    btVersionList = btList;
                    deviceVersion = "0";
                    deviceConnected = true;
                }

                // If none of the three branches matched, deviceConnected stays false and the
                // method goes straight to the end and returns "".
                if (deviceConnected)
                {
                    // The server query is skipped only when the version is "0.0" and the first
                    // bootloader entry is null together. The recovery branch sets "0", so it
                    // always passes this test.
                    if ((deviceVersion != "0.0") || (btVersionList[0] != null))
                    {
                        // The same URL, carrying the firmware version, product name and first
                        // bootloader version, is used for both the reachability probe and the
                        // download.
                        if (CheckForInternetConnection(globalWebPage + "releases1&firmware=" + deviceVersion + "&product=" + device + "&bootloader=" + btVersionList[0]))
                        {
                            WebClient n = new WebClient();
                            var webPageUrlToRead = globalWebPage + "releases1&firmware=" + deviceVersion + "&product=" + device + "&bootloader=" + btVersionList[0];
                            // The response must be a flat JSON object of string values. The four
                            // keys read next must be present with exact casing, or the indexer
                            // throws and the outer catch reports a download error.
                            var firmwareUpdatePage = n.DownloadString(webPageUrlToRead);
                            n.Dispose();
                            // An empty response counts as the server being unavailable and goes to
                            // the Warning_ServerNotAvailable branch.
                            if (firmwareUpdatePage != "")
                            {
                                var jObject = new JavaScriptSerializer();
                                var namePairs = jObject.Deserialize<Dictionary<string, string>>(firmwareUpdatePage);

                                FirmwareDownload = namePairs["Firmware"];
                                BootlaoderDownload = namePairs["Bootloader"];
                                Bootloader_UpdaterDownload = namePairs["Bootloader_Updater"];
                                release = namePairs["Release"];


                                //there is firmware, bootloader and bootloader_updater files to be downloaded. We need these lines to check if one of these fails to download.
                                if (FirmwareDownload != null)
                                {
                                    // Each component is either "no update" (compared without
                                    // regard to case), which sets its result_* flag to false, or
                                    // it supplies a file name and URL and sets the flag to true. A
                                    // null value leaves the field unchanged from any earlier call.
                                    if (FirmwareDownload.ToLower() == "no update")
                                        result_FW = false;
                                    else
                                    {
                                        fmFileName = namePairs["Firmware_FileName"];
                                        fmDownloadUrl = namePairs["Firmware_Url"];
                                        result_FW = true;
                                    }
                                }
                                if (BootlaoderDownload != null)
                                {
                                    if (BootlaoderDownload.ToLower() == "no update")
                                    {
                                        // updateFWOnly becomes true when either the bootloader or
                                        // its updater needs no update. It is stored per device as
                                        // "<device>UpdateFWOnly" in lowercase ("true" or "false").
                                        updateFWOnly = true;
                                        result_BL = false;

                                    }
                                    else
                                    {
                                        btldrFilename = namePairs["Bootloader_FileName"];
                                        btldrDownloadUrl = namePairs["Bootloader_URL"];
                                        result_BL = true;
                                    }

                                }
                                if (Bootloader_UpdaterDownload != null)
                                {
                                    if (Bootloader_UpdaterDownload.ToLower() == "no update")
                                    {
                                        updateFWOnly = true;
                                        result_BLUB = false;
                                    }
                                    else
                                    {
                                        btldrUpdFileName = namePairs["Bootloader_Updater_FileName"];
                                        btldrUpdDownloadUrl = namePairs["Bootloader_Updater_Url"];
                                        result_BLUB = true;
                                    }
                                }

                                //this setting is to keep track of what is currently on the device and if it needs to be overwritten by an updater file or be downloaded and created all together
                                if (settings[device + "UpdateFWOnly"] == null)
                                    settings.Add(device + "UpdateFWOnly", updateFWOnly.ToString().ToLower());
                                else
                                    settings[device + "UpdateFWOnly"].Value = updateFWOnly.ToString().ToLower();

                                //if any update is available lets update all and just make sure we dont recompile and redownload if the Updater file is there but the bootloader or firmware file are.
                                if (result_FW || result_BLUB || result_BL)
                                    result = "UPDATE";
                                else
                                {
                                    // If no component needs updating, the up-to-date label is set
                                    // and the method returns null without any dialog, even when
                                    // alertOverRide is false.
                                    result = "NOUPDATE";                       
                                    lbl_CheckForUpdate.Content = (string)Application.Current.Resources["Message_SoftwareUptoDate"];
                                    return null;
                                }

                                //check if the windows settings has the file names for the files just downloaded by checking if the Updater file name is there and 
                                //if the Updater file version is same as whats stored
                                if (result.Equals("UPDATE"))
                                {
                                    // Each needed file name is compared with the name last
                                    // recorded in appSettings under "<device>BLU", "<device>BL" or
                                    // "<device>FM". A missing key becomes "Not Found", which never
                                    // equals a real name. For example, a server file "fw_2.bin"
                                    // with <device>FM = "fw_2.bin" gives FM = DOWNLOADED.
                                    if (result_BLUB)
                                    {
                                        string fileName = appSettings[device + "BLU"] ?? "Not Found";
                                        if (btldrUpdFileName.Equals(fileName))
                                            BU = "DOWNLOADED";
                                        else
                                            BU = "NOTDOWNLOADED";
                                    }
                                    if (result_BL)
                                    {
                                        string fileName = appSettings[device + "BL"] ?? "Not Found";
                                        if (btldrFilename.Equals(fileName))
                                            BL = "DOWNLOADED";
                                        else
                                            BL = "NOTDOWNLOADED";
                                    }
                                    if (result_FW)
                                    {
                                        string fileName = appSettings[device + "FM"] ?? "Not Found";
                                        if (fmFileName.Equals(fileName))
                                            FM = "DOWNLOADED";
                                        else
                                            FM = "NOTDOWNLOADED";
                                    }
                                }// End of checking the download status of the files just downloaded

                                //If I check this condition and all the files were previously downloaded and in the directory this will prevent extra downloads of those same files in the patch statement confusing the download humor of the updater. 
                                if ((BU.Equals("DOWNLOADED") && BL.Equals("DOWNLOADED") && FM.Equals("DOWNLOADED"))
                                    || (BU.Equals("none") && BL.Equals("none") && FM.Equals("DOWNLOADED")))
                                {
                                    // This point is reached when all three needed files are
                                    // already recorded, or when only firmware needed updating and
                                    // it is recorded ("none" means that component needed no
                                    // update). With a live device one Yes/No prompt is shown.
                                    // Otherwise, in recovery, two dialogs are shown.
                                    if (SwiCpx.isConnected() || SwiCPxBtldr.isDeviceConnected())
                                    {
                                        // With alertOverRide true, no prompt appears and execution
                                        // continues into the download section. That section skips
                                        // files already on disk but still rewrites the settings
                                        // and the pointer file.
                                        if (!alertOverRide)
                                        {
                                            var fileDownloadstatus = CustomMsg1.Show((string)Application.Current.Resources["Message_UpdateNow"], (string)Application.Current.Resources["txt_No"], (string)Application.Current.Resources["txt_Yes"], this);
                                            if (fileDownloadstatus)
                                            {
                                                // With waitToRunUpdate, only UpdateNext is set and
                                                // the method returns null, leaving the run to
                                                // whoever reads the flag. Otherwise
                                                // updateFirmware(0) runs immediately, before the
                                                // cursor is reset.
                                                if (waitToRunUpdate)
                                                    UpdateNext = true;
                                                else
                                                    updateFirmware(0);

                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                return null;
                                            }
                                            else
                                            {
                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                return null;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!alertOverRide)
                                        {
                                            // The first dialog is only informational. Its result
                                            // is overwritten by the Yes/No answer to the second
                                            // dialog.
                                            var fileDownloadstatus = CustomMsg1.Show1((string)Application.Current.Resources["Message_AlreadyDownloadedUpdate"], (string)Application.Current.Resources["txt_OK"], this);
                                            this.Cursor = System.Windows.Input.Cursors.Arrow;
                                            fileDownloadstatus = CustomMsg1.Show((string)Application.Current.Resources["Message_AlreadyDownloadedUpdateNow"], (string)Application.Current.Resources["txt_No"], (string)Application.Current.Resources["txt_Yes"], this);
                                            if (fileDownloadstatus)
                                            {
                                                if (waitToRunUpdate)
                                                    UpdateNext = true;
                                                else
                                                    updateFirmware(0);
                                                mainWindow.IsEnabled = true;
                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                return null;
                                            }
                                            else
                                            {
                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                return null;
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    if (!alertOverRide)
                                    {
                                        // The wait cursor is set before the prompt. After a Yes it
                                        // stays on through the downloads and is reset only when
                                        // the method ends or returns.
                                        this.Cursor = System.Windows.Input.Cursors.Wait;
                                        var Updatestatus = CustomMsg1.Show((string)Application.Current.Resources["Message_FirmwareUpdateAvailable"], (string)Application.Current.Resources["txt_No"], (string)Application.Current.Resources["txt_Yes"], this);

                                        //check if user says no to download
                                        if (!Updatestatus)
                                        {
                                            this.Cursor = System.Windows.Input.Cursors.Arrow;
                                            return null;
                                        }
                                    }
                                }

                                //directory is the leaf directory for the files that just decided need downloading
                                //release and file names each name a single entry inside the firmware directory
                                checkPathSegment(release.Trim());
                                // Every server-supplied name used in a path is validated. Null
                                // names, from components with no update, pass. ".", ".." and any
                                // name with a character from GetInvalidFileNameChars, which
                                // includes both slash characters, raise InvalidDataException in
                                // the outer catch.
                                checkPathSegment(btldrUpdFileName);
                                checkPathSegment(btldrFilename);
                                checkPathSegment(fmFileName);

                                // For example, device "Dev" and release " R2 " give "Dev\R2",
                                // because the release is trimmed before use.
                                directory = device + "\\" + release.Trim();

                                string cpxDirectory = System.IO.Directory.GetCurrentDirectory();
                                string firmwareRootDirectory = getFirmwareDirectory();
                                // The trailing backslash lets each file name be appended directly
                                // when the download targets are built.
                                firmwareDir = firmwareRootDirectory + "\\" + directory + "\\";//need a trailing slash

                                Console.WriteLine("FirwmareDirect = " + firmwareDir);

                                if (!Directory.Exists(firmwareDir))
                                    Directory.CreateDirectory(firmwareDir);// create (the leaf) firmware directory if it doesn't exist. Exp: ...\Firmware\CP5\R1.20

                                //14DEC15 Browse path init
                                try
                                {
                                    // The default firmware path file for the matching product is
                                    // rewritten as <root>\Files\. getFirmwareDirectory trims that
                                    // back. For example, root C:\App\Firmware is saved as
                                    // C:\App\Firmware\Files\, and the next read finds
                                    // "\firmware\files" and returns C:\App\Firmware again.
                                    string defPath5 = cpxDirectory + "\\Resources\\" + (string)Application.Current.Resources["Device2"] + "_firmwarepath.txt";
                                    string defPath3 = cpxDirectory + "\\Resources\\" + (string)Application.Current.Resources["Device1"] + "_firmwarepath.txt";
                                    string CpxUpdatefirmwarepath = firmwareRootDirectory;//set by default to the full path exp = (...\\Firmware)
                                    Console.WriteLine("CpxUpdatefirmwarepath = " + CpxUpdatefirmwarepath);
                                    if (!CpxUpdatefirmwarepath.ToLower().Contains("\\files"))
                                    {
                                        CpxUpdatefirmwarepath = CpxUpdatefirmwarepath + "\\Files\\";
                                    }
                                    Console.WriteLine("CpxUpdatefirmwarepath after \\files ext added = " + CpxUpdatefirmwarepath );

                                    if (!Directory.Exists(CpxUpdatefirmwarepath))
                                        Directory.CreateDirectory(CpxUpdatefirmwarepath);
                                    if (getProductLabel() == (string)Application.Current.Resources["Device2"])
                                    {
                                        using (FileStream fs = File.Create(defPath5))//save default to as if it was set to txtBrowse via dialog
                                        {
                                            // UTF8Encoding.GetBytes does not emit a byte-order
                                            // mark, and no newline is written, so ReadLine returns
                                            // the whole path.
                                            Byte[] countchars = new UTF8Encoding(true).GetBytes(CpxUpdatefirmwarepath);
                                            fs.Write(countchars, 0, countchars.Length);
                                        }
                                    }
                                    if (getProductLabel() == (string)Application.Current.Resources["Device1"])
                                    {
                                        using (FileStream fs = File.Create(defPath3))//save default to as if it was set to txtBrowse via dialog
                                        {
                                            Byte[] countchars = new UTF8Encoding(true).GetBytes(CpxUpdatefirmwarepath);
                                            fs.Write(countchars, 0, countchars.Length);
                                        }
                                    }
                                }
                                catch (Exception exeption)
                                {
                                    // Failures while saving the default path are only logged, and
                                    // the downloads continue.
                                    Console.WriteLine(exeption);
                                }
                                //14DEC15 Browse path end

                                if (Bootloader_UpdaterDownload != null && !Bootloader_UpdaterDownload.Equals("No Update"))
                                {
                                    // Each file is downloaded only if it is not already in the
                                    // release folder, so a repeated check reuses local files. The
                                    // name is then recorded in settings and saved immediately. On
                                    // any failure the component is marked FAIL and the whole
                                    // release folder is deleted, including files fetched by
                                    // earlier steps.
                                    try
                                    {
                                        if (!Directory.Exists(firmwareDir))
                                            Directory.CreateDirectory(firmwareDir);
                                        Console.WriteLine("firmwareDir BU download. firmwareDir = " + firmwareDir); 
                                        if (!File.Exists(firmwareDir + btldrUpdFileName))
                                        {
                                            using (WebClient updateFile = new WebClient())
                                            {
                                                updateFile.DownloadFile(btldrUpdDownloadUrl, firmwareDir + btldrUpdFileName);
                                            }
                                        }
                                        if (settings[device + "BLU"] == null)
                                            settings.Add(device + "BLU", btldrUpdFileName);
                                        else
                                            settings[device + "BLU"].Value = btldrUpdFileName;
                                        config.Save(ConfigurationSaveMode.Modified);
                                        ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
                                        BU = "SUCCESS";
                                    }
                                    catch (Exception e)
                                    {
                                        BU = "FAIL";
                                        Directory.Delete(firmwareDir, true);
                                    }
                                }
                                else if (Bootloader_UpdaterDownload != null)
                                    BU = "NONE";


                                if (BootlaoderDownload != null && !BootlaoderDownload.Equals("No Update"))
                                {
                                    try
                                    {
                                        // Existence is checked again because a failure in the
                                        // previous component deletes the release folder.
                                        if (!Directory.Exists(firmwareDir))
                                            Directory.CreateDirectory(firmwareDir);
                                        if (!File.Exists(firmwareDir + btldrFilename))
                                        {
                                            using (WebClient bootloaderFile = new WebClient())
                                            {
                                                bootloaderFile.DownloadFile(btldrDownloadUrl, firmwareDir + btldrFilename);
                                            }
                                        }
                                        if (settings[device + "BL"] == null)
                                            settings.Add(device + "BL", btldrFilename);
                                        else
                                            settings[device + "BL"].Value = btldrFilename;
                                        config.Save(ConfigurationSaveMode.Modified);
                                        ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
                                        BL = "SUCCESS";
                                    }
                                    catch (Exception exception)
                                    {
                                        BL = "FAIL";
                                        Directory.Delete(firmwareDir, true);
                                    }
                                }
                                else if (BootlaoderDownload != null)
                                    BL = "NONE";
                                if (FirmwareDownload != null && !FirmwareDownload.Equals("No Update"))
                                {
                                    // The firmware step follows the same pattern: download if
                                    // absent, record <device>FM, save and refresh the config, then
                                    // mark SUCCESS or FAIL.
                                    try
                                    {
                                        if (!Directory.Exists(firmwareDir))
                                            Directory.CreateDirectory(firmwareDir);
                                        if (!File.Exists(firmwareDir + fmFileName))
                                        {
                                            using (WebClient firmwareFile = new WebClient())
                                            {
                                                firmwareFile.DownloadFile(fmDownloadUrl, firmwareDir + fmFileName);
                                            }
                                        }
                                        if (settings[device + "FM"] == null)
                                            settings.Add(device + "FM", fmFileName);
                                        else
                                            settings[device + "FM"].Value = fmFileName;
                                        config.Save(ConfigurationSaveMode.Modified);
                                        ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
                                        FM = "SUCCESS";
                                    }
                                    catch (Exception exception)
                                    {
                                        FM = "FAIL";
                                        Directory.Delete(firmwareDir, true);

                                    }
                                }
                                else if (FirmwareDownload != null)
                                    FM = "NONE";
                                // The console line reports each component's final state: SUCCESS,
                                // FAIL, NONE, or a value left over from the earlier check.
                                Console.WriteLine("BU Download: " + BU + " BL Download " + BL + "FW Download " + FM);
                                // When all three components needed updates, all three must reach
                                // SUCCESS. In any other case where firmware needed an update, such
                                // as firmware alone or a mix, only FM is checked, in the next
                                // branch.
                                if (Bootloader_UpdaterDownload != null && !Bootloader_UpdaterDownload.Equals("No Update") && BootlaoderDownload != null && !BootlaoderDownload.Equals("No Update") && FirmwareDownload != null && !FirmwareDownload.Equals("No Update"))
                                {
                                    if (BU.Equals("SUCCESS") && BL.Equals("SUCCESS") && FM.Equals("SUCCESS"))
                                    {
                                        //check directory for update files exists, create it if not
                                        string firmwareFiles = firmwareRootDirectory;
                                        string firmwareFilesUpdateDirectory = firmwareFiles;
                                        Console.WriteLine("Update CpxUpddirectory = " + firmwareFilesUpdateDirectory);
                                        // Files is appended only when the root does not already
                                        // contain "\files", which avoids nesting a second Files
                                        // folder.
                                        if (!firmwareFilesUpdateDirectory.ToLower().Contains("\\files"))
                                            firmwareFilesUpdateDirectory = firmwareFiles + "\\Files";
                                        
                                        if (!Directory.Exists(firmwareFilesUpdateDirectory))
                                        {
                                            Directory.CreateDirectory(firmwareFilesUpdateDirectory);// create files directory inside firmware directory

                                        }

                                        firmwareFilesLocation = "";
                                        // The pointer file is named <Device2
                                        // resource>_<date>.CP5update for device names containing
                                        // "cp5", and <Device1 resource>_<date>.CP2update for names
                                        // containing "cp2". If neither matches, the location stays
                                        // "" and File.Create throws, which lands in the outer
                                        // catch.
                                        if (device.ToLower().Contains("cp5"))
                                        {
                                            firmwareFilesLocation = firmwareFilesUpdateDirectory + "\\" + (string)Application.Current.Resources["Device2"] + "_" + newTime + ".CP5update";
                                        }
                                        else if (device.ToLower().Contains("cp2"))
                                        {
                                            firmwareFilesLocation = firmwareFilesUpdateDirectory + "\\" + (string)Application.Current.Resources["Device1"] + "_" + newTime + ".CP2update";
                                        }
                                        File.Create(firmwareFilesLocation).Close();
                                        writer = new StreamWriter(firmwareFilesLocation, false);
                                        // The pointer file holds one line: the release folder,
                                        // with its trailing backslash.
                                        writer.WriteLine(firmwareDir);
                                        writer.Close();
                                        if (settings[device + "UpdateFWOnly"] == null)
                                            settings.Add(device + "UpdateFWOnly", updateFWOnly.ToString().ToLower());
                                        else
                                            settings[device + "UpdateFWOnly"].Value = updateFWOnly.ToString().ToLower();

                                        if (!alertOverRide)
                                        {
                                            // With alertOverRide true, this prompt is skipped and
                                            // the pointer path is returned at the end.
                                            var fileDownloadstatus = CustomMsg1.Show((string)Application.Current.Resources["Success_DownloadedFilesUpdateNow"], (string)Application.Current.Resources["txt_No"], (string)Application.Current.Resources["txt_Yes"], this);
                                            if (fileDownloadstatus)
                                            {
                                                if (waitToRunUpdate)
                                                    UpdateNext = true;
                                                else
                                                    updateFirmware(0);
                                                mainWindow.IsEnabled = true;
                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                return null;
                                            }
                                            else
                                            {
                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                return null;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // If any of the three downloads failed, the error is shown
                                        // and the release folder is removed, so no partial set
                                        // stays on disk.
                                        CustomMsg1.Show1((string)Application.Current.Resources["Error_DownloadFiles"], (string)Application.Current.Resources["txt_OK"], this);
                                        Directory.Delete(firmwareDir, true);
                                    }
                                }
                                else if (FirmwareDownload != null && !FirmwareDownload.Equals("No Update"))//we only download firmware files now
                                {
                                    if (FM.Equals("SUCCESS"))
                                    {
                                        // In this branch the pointer file goes under root\Files.
                                        // That Files folder comes from the default-path block
                                        // earlier in this method, since only the root is ensured
                                        // here.
                                        string firmwareFiles = firmwareRootDirectory;
                                        string firmwareFilesUpdateDirectory = firmwareFiles;
                                        
                                        if (!Directory.Exists(firmwareFilesUpdateDirectory))
                                        {
                                            Directory.CreateDirectory(firmwareFilesUpdateDirectory);// create files directory inside firmware directory
                                        }

                                        firmwareFilesLocation = "";
                                        string FirWImageName = "";                                                                               
                                        if (device.ToLower().Contains("cp5"))
                                        {
                                            firmwareFilesLocation = firmwareFiles + "\\Files\\" + (string)Application.Current.Resources["Device2"] + "_" + newTime + ".CP5update";
                                        }
                                        else if (device.ToLower().Contains("cp2"))
                                        {
                                            firmwareFilesLocation = firmwareFiles + "\\Files\\" + (string)Application.Current.Resources["Device1"] + "_" + newTime + ".CP2update";
                                        }
                                        File.Create(firmwareFilesLocation).Close();
                                        writer = new StreamWriter(firmwareFilesLocation, false);
                                        writer.WriteLine(firmwareDir);
                                        writer.Close();
                                        if (settings[device + "UpdateFWOnly"] == null)
                                            settings.Add(device + "UpdateFWOnly", updateFWOnly.ToString().ToLower());
                                        else
                                            settings[device + "UpdateFWOnly"].Value = updateFWOnly.ToString().ToLower();

                                        if (!alertOverRide)
                                        {
                                            var fileDownloadstatus = CustomMsg1.Show((string)Application.Current.Resources["Success_DownloadedFilesUpdateNow"], (string)Application.Current.Resources["txt_No"], (string)Application.Current.Resources["txt_Yes"], this);
                                            if (fileDownloadstatus)
                                            {
                                                if (waitToRunUpdate)
                                                    UpdateNext = true;
                                                else
                                                    updateFirmware(0);
                                                mainWindow.IsEnabled = true;
                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                return null;
                                            }
                                            else
                                            {
                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                return null;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The error is shown only when alerts are not overridden.
                                        // The folder is deleted only if it still exists, since a
                                        // failed download may already have removed it.
                                        if (!alertOverRide)
                                            CustomMsg1.Show1((string)Application.Current.Resources["Error_DownloadFiles"], (string)Application.Current.Resources["txt_OK"], this);
                                        if (Directory.Exists(firmwareDir))
                                            Directory.Delete(firmwareDir, true);
                                    }
                                }
                            }
                            else
                            {
                                if (!alertOverRide)
                                {
                                    // This branch is reached when the server returned an empty
                                    // body.
                                    CustomMsg1.Show1((string)Application.Current.Resources["Warning_ServerNotAvailable"], (string)Application.Current.Resources["txt_OK"], this);
                                }
                            }
                        }
                        else
                        {
                            if (!alertOverRide)
                            {
                                // This branch is reached when the internet probe for the releases
                                // URL failed.
                                CustomMsg1.Show1((string)Application.Current.Resources["Error_NoInternet"], (string)Application.Current.Resources["txt_OK"], this);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception is logged, reported unless alerts are overridden, and followed by
                // removal of the release folder. Directory.Exists returns false for a null path,
                // so failures before firmwareDir is set delete nothing.
                Console.WriteLine(e.ToString());
                if (!alertOverRide)
                {
                    CustomMsg1.Show1((string)Application.Current.Resources["Error_DownloadFiles"], (string)Application.Current.Resources["txt_OK"], this);
                }
                if (Directory.Exists(firmwareDir))
                    Directory.Delete(firmwareDir, true);
            }

            // Every path that reaches the end restores the arrow cursor, including the path
            // through the catch.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            if (isWindowLoaded && UpdateNext)
                updateFirmware(0); //just download everything, exe can tell if its 3 or 5 in update fcn

            // This returns "" unless a pointer file was written on a path that did not return
            // early.
            return firmwareFilesLocation;

        }

        private static void checkPathSegment(string name)
        {
            // Null is allowed because components that need no update leave their file name unset.
            if (name == null)
                return;
            // For example, "fw.bin" passes, while "..\fw.bin" is rejected because it contains a
            // backslash.
            if (name == "." || name == ".." || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                throw new InvalidDataException("Invalid file or directory name: " + name);
        }

        private void redownloadUpdateFiles()
        {
            //simulate calling sync on the check for update fcn w/o the need to redownload
            string result = checkForUpdate(true, false);// if result == null then nothing is there to update, this method holds valid local files

            // The result may be null, "" or a pointer file path, and mode 1 passes it to
            // updateFirmware as it is.
            updateFirmware(1, result); //do not download stuff, just go into files based on result
        }

        //update btn: called from UI thread. 
        private void beginUpdate(object sender, RoutedEventArgs e)
        {
            // Index 0 is the placeholder entry, so that selection only shows a warning. Any other
            // entry sets the label and starts the update.
            string label = cb_devicePick_UpdateFirmware.SelectedValue.ToString();
            if (cb_devicePick_UpdateFirmware.SelectedIndex == 0)
            {     
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_selectDevice"], (string)Application.Current.Resources["txt_OK"], this);
            }
            else
            {       
                SetLabel(label);

                // Holding either Ctrl key passes null and true as the extra arguments to
                // updateFirmware. Otherwise updateFirmware runs with its defaults in mode 0.
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl))//ctrl hack forces old updater
                {
                    updateFirmware(0, null, true);
                }
                else
                {
                    updateFirmware(0);
                }
            }
        }
        #endregion


    }
}
