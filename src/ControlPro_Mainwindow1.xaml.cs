/*
 * Drives the main window of a USB device configuration tool. The device shows up either as a
 * running unit (SwiCpx) or in bootloader mode (SwiCPxBtldr). The constructor picks web endpoints
 * and a resource dictionary from settings, checks the Resources folder and creates both device
 * objects. It then downloads the car and radio lists behind a splash window and builds the
 * controls; if a device is already attached, it runs the same insertion handler. Usb_DeviceAdded
 * reads DIP switches and stored vehicle and radio configs to choose the manual, create-config or
 * mapping screen. The USB handlers share grayButtons, themeColor and the DIP fields, and both do
 * nothing while a firmware update is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Net;
using USB_HID1;
using System.Media;

using System.Windows.Interop;
using System.Management;

using Microsoft.Win32;
using ControlPro.Properties;



namespace ControlPro 
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private Variables
        /// <summary>
        /// Built as a field initializer, so it exists before the constructor body runs.
        /// </summary>
        USBHID usbConn = new USBHID("vid_1234", "pid_0007");       // Control PROe device vid and pid


        /// <summary>
        /// The constructor sets both flags to false again before doing anything else.
        /// </summary>
        private bool UpdateNext = false;
        private bool isWindowLoaded = false;
            
        /// <summary>
        /// Holds the endpoint up to "message="; callers append a message name such as "cars" or
        /// "radios", plus any query arguments.
        /// </summary>
        private string globalWebPage = "";
        /// <summary>
        /// Same service directory as globalWebPage but without the script name, for building other
        /// URLs under it.
        /// </summary>
        public string globalWebPagedir = "";
        private string URL_bootloaderUpdater = null;
        private string URL_bootloader = null;
        private string URL_firmware = null;
        private string dirName = null;
        /// <summary>
        /// Folder name under Resources, read from color.txt by ThemeUpdate; every themed image path
        /// is built from it, e.g. "blue" gives Resources\blue\button-bg-double-line-hover.png.
        /// </summary>
        private string themeColor = null;
        private string initialDir = null;
        /// <summary>
        /// Labels of buttons shown as disabled. The USB handlers clear it when a device connects.
        /// While the firmware-update label is in it, both handlers stop early and leave the screen
        /// as it is.
        /// </summary>
        List<string> grayButtons = new List<string>();
        private string bgColorImage = null;
        private bool isWiringDiagram = false;        
        private string firmwareUpdateFileName = null;
        private string bootloaderUpdaterFileName = null;
        private string bootloaderFileName = null;
        /// <summary>
        /// Starts at None; startNextUpdateTimer_Tick is wired to the timer that steps through
        /// updates.
        /// </summary>
        private UpdateStep nextUpdateStep = UpdateStep.None;
        /// <summary>
        /// When true and the UpdateControlPro tab is selected, both USB handlers only refresh the
        /// device objects and leave the UI alone. When true, it also suppresses the update check
        /// after insertion.
        /// </summary>
        private bool UpdateControlPRO = false;
        private bool UpdateCancelorComplete = false;
        private int NumberOfUpdates = 1;

        /// <summary>
        /// Copied from settings in the constructor; only the exact lowercase value checked there
        /// switches endpoints and dictionaries.
        /// </summary>
        public string manufacturer = "";
        
        
        /// <summary>
        /// 255 is the starting value and is reset before each DIP read; Usb_DeviceAdded treats 255,
        /// 0 and other values as three different cases.
        /// </summary>
        private byte vehDIP = 255;
        /// <summary>
        /// 0 means no radio selection; the mapping screen is chosen from DIP switches only when
        /// this is non-zero.
        /// </summary>
        private byte radioDIP = 0;
        /// <summary>
        /// Set to "Computer" whenever a running device is detected on insertion.
        /// </summary>
        private string deviceProgrammingMode = null;
        private string manualModeRadio = null;
        /// <summary>
        /// Reset to the txt_None resource string on every removal.
        /// </summary>
        private string deviceProgramming = null;

        /// <summary>
        /// Raw text from the "cars" and "radios" requests in the constructor; these stay null when
        /// either endpoint check fails or the download throws.
        /// </summary>
        private string webCarData = null;
        private string webRadioData = null;

        private string year1 = null;
        private string model1 = null;
        private string make1 = null;
        private string mark1 = null;
        private string option1 = null;
        private string radiomake1 = null;
        private string radioReplacementConfig = null;
        private string radioReplacementPart = null;

        private string year2 = null;
        private string model2 = null;
        private string make2 = null;
        private string option2 = null;
        private string mark2 = null;
        private string radiomake2 = null;
        private string webConfigData = null;

        private bool useRadioPartConfig = false;

        public string PartNameDordevia = null;

        private int flag = 0;                       // Var for determine whether the next button is clicked for the first time
        private int backFlag = 0;                   // Var for determine whether the back button is clicked for the first time

        private string FWID = null;
        private string BLId = null;
        private string BLUID = null;
        private string fileToUpdate = null;

        /// <summary>
        /// While true, a device found in bootloader mode on insertion is not passed to
        /// runDevice(0).
        /// </summary>
        private bool RecoveryModeActive = false;        



        /// <summary>
        /// Two separate CP2partNames holders, one for each route (universal and vehicle specific);
        /// both are created with the window.
        /// </summary>
        private CP2partNames universal = new CP2partNames();
        private CP2partNames vehiclespecific = new CP2partNames();
        private string finalflag = "";

        /// <summary>
        /// Set once in the constructor; it decides the web path, the dictionary file, the language
        /// sent to the server and the first tab shown.
        /// </summary>
        public bool isDordevia = false;
        public bool isAutoleads = false;
        /// <summary>
        /// Filled only for the dordevia build; otherwise it stays empty and requests carry
        /// "language=" with no value.
        /// </summary>
        public string AppLanguage = "";
        public bool universalRoute = false;

        #endregion

        #region Event Handlers
        
        // Event Handler for USB Insert
        void Usb_DeviceAdded()
        {
            // Runs on insertion and from the constructor when a device is already attached, so it
            // must only be called after InitializeComponent has created the controls.
            WriteToLog("Usb_DeviceAdded");

            Console.WriteLine("-----  in Usb_DeviceAdded...");
            // Both device objects refresh their connection state first; the isDeviceConnected and
            // isConnected checks below depend on it.
            SwiCPxBtldr.deviceChange();
            SwiCpx.deviceChange();

            // During a firmware update the update flow owns the device, so insertions caused by it
            // are ignored here.
            if (UpdateControlPro.IsSelected == true && UpdateControlPRO == true)
            {
            }
            else
            {
                // The window stays disabled through device queries and screen changes; it is
                // re-enabled at the end of this branch even when an exception was caught.
                mainWindow.IsEnabled= false;

                Console.WriteLine("-----  in Usb_DeviceAdded. Check dev type..");

                // Bootloader mode is checked first, so a device in that mode never reaches the DIP
                // switch and config reads below.
                if (SwiCPxBtldr.isDeviceConnected())
                {
                    if (RecoveryModeActive == false)
                    {
                        try
                        {
                            Console.WriteLine("in Usb_DeviceAdded.  SwiCPxBtldr..");
                            // Any exception is only written to the console, and the buttons below
                            // are still re-enabled.
                            SwiCPxBtldr.runDevice(0);
                        }
                        catch(Exception e1 )
                        {
                            Console.WriteLine(e1.Message);
                        }
                    } 

                    // Restores the firmware menu and the five configuration buttons to enabled and
                    // full opacity, and clears the grayed list.
                    menu_Firmwarebtn.IsEnabled = true;
                    menu_Firmwarebtn.Opacity = 1;
                    lblFirmware.Opacity = 1;

                    grayButtons.Clear();

                    button11.IsEnabled = true;
                    button12.IsEnabled = true;
                    button13.IsEnabled = true;
                    button14.IsEnabled = true;
                    button15.IsEnabled = true;

                    button11.Opacity = 1;
                    button12.Opacity = 1;
                    button13.Opacity = 1;
                    button14.Opacity = 1;
                    button15.Opacity = 1;

                    grayButtons.Clear();
                    SetLabel(null);                    
                }
                else if (SwiCpx.isConnected())
                {
                    try
                    {
                        Console.WriteLine("------in Usb_DeviceAdded.. SwiCpx.");
                        deviceProgrammingMode = "Computer";

                        // If button13 or button14 is already enabled and the firmware button is
                        // not grayed, the UI is treated as already set up. In that case only the
                        // window is re-enabled and no DIP or config read happens.
                        if ((button13.IsEnabled || button14.IsEnabled) && !grayButtons.Contains((string)Application.Current.Resources["btn_Firmware_UpdateControlPro"]))
                        {
                            mainWindow.IsEnabled = true;
                        }
                        else
                        {
                            // Starting from 255 means the 255 branch applies unless the DIP read
                            // below stores another value.
                            vehDIP = 255;
                            SetLabel(null);
                            SetRecoveryMode(false);

                            menu_Firmwarebtn.IsEnabled = true;
                            menu_Firmwarebtn.Opacity = 1;
                            lblFirmware.Opacity = 1;

                            grayButtons.Clear();

                            button11.IsEnabled = true;
                            button12.IsEnabled = true;
                            button13.IsEnabled = true;
                            button14.IsEnabled = true;
                            button15.IsEnabled = true;

                            button11.Opacity = 1;
                            button12.Opacity = 1;
                            button13.Opacity = 1;
                            button14.Opacity = 1;
                            button15.Opacity = 1;

                            grayButtons.Clear();
                            // StartBackgroundWorkerThread is called before each device query in
                            // this handler.
                            SwiCpx.StartBackgroundWorkerThread();
                            SwiCpx.USB_getCurrentDipSwitches(ref vehDIP, ref radioDIP);
                            SwiCpx.StartBackgroundWorkerThread();

                            // A stored vehicle config of 0 selects manual mode before any DIP
                            // value is looked at; e.g. config 0 with vehDIP 3 still opens manual
                            // mode.
                            if ((SwiCpx.UMS_getVehicleConfig()).ToString() == "0")
                            {
                                button14.Background = FillBackground(@"Resources\" + themeColor + "\\button-bg-double-line-hover.png");
                                ManualMode();
                            }

                            else if (vehDIP == 255)
                            {
                                // DIP 255 means the stored configuration decides: both configs are
                                // read from the device and the menu buttons are reset before one
                                // is marked as active.
                                InitailButton1to4Color(themeColor);
                                InitialButton11to16Color(themeColor);
                                Button1Press();                             

                                SwiCpx.StartBackgroundWorkerThread();
                                byte vehConfig = SwiCpx.UMS_getVehicleConfig();
                                SwiCpx.StartBackgroundWorkerThread();
                                byte radioConfig = SwiCpx.UMS_getRadioConfig();

                                // Both values must be set for mapping. For example, vehConfig 5
                                // with radioConfig 2 opens mapping, while vehConfig 255 or
                                // radioConfig 0 opens create-config.
                                if (vehConfig != 255 && radioConfig != 0)
                                {
                                    menu_Configbtn.Background = FillBackground(@"Resources\" + themeColor + "\\config-icon-hover.png");
                                    button13.Background = FillBackground(@"Resources\" + themeColor + "\\button-bg-double-line-hover.png");
                                    MappingScreenTrigger();
                                    WriteToLog("Mapping screen is selected based on UMS. DIP=255");
                                    SWMapping.IsSelected = true;
                                    // In both outcomes button14 (manual-mode highlight target) is
                                    // dimmed and disabled.
                                    button14.IsEnabled = false;
                                    button14.Opacity = 0.5;
                                }
                                else
                                {
                                    menu_Configbtn.Background = FillBackground(@"Resources\" + themeColor + "\\config-icon-hover.png");
                                    button11.Background = FillBackground(@"Resources\" + themeColor + "\\button-bg-double-line-hover.png");
                                    ShowCreateConfigure();
                                    WriteToLog("Create Config screen is selected.");
                                    button14.IsEnabled = false;
                                    button14.Opacity = 0.5;
                                }
                                
                            }

                            else if (vehDIP == 0)
                            {
                                // vehDIP 0 selects manual mode regardless of radioDIP.
                                ManualMode();
                                WriteToLog("Manual Mode Show...Learning screen is selected. DIP=0");
                            }

                            else if (vehDIP != 0 && vehDIP != 255 && radioDIP != 0)
                            {
                                // Non-default vehicle and radio switches go straight to mapping. A
                                // case such as vehDIP 4 with radioDIP 0 falls into the empty
                                // branch below and keeps the current screen.
                                InitailButton1to4Color(themeColor);
                                InitialButton11to16Color(themeColor);
                                menu_Configbtn.Background = FillBackground(@"Resources\" + themeColor + "\\config-icon-hover.png");
                                button13.Background = FillBackground(@"Resources\" + themeColor + "\\button-bg-double-line-hover.png");
                                Button1Press();
                                SWMapping.IsSelected = true;
                                MappingScreenTrigger();
                                WriteToLog("Mapping screen is selected based on DIP switches.");
                                button14.IsEnabled = false;
                                button14.Opacity = 0.5;
                            }

                            else
                            {
                            }

                            // The update check runs after screen selection and only outside the
                            // update flow.
                            if (UpdateControlPRO == false) checkForUpdate(false, false);

                        }
                    }
                    catch (Exception e2)
                    {
                        // Failures are written both to the console and to the log; the window is
                        // still re-enabled below.
                        Console.WriteLine(e2.ToString());
                        WriteToLog(e2.ToString());
                    }
                }
                // Reached after either device branch, and also when neither device type is
                // connected.
                mainWindow.IsEnabled = true;
            }
        }

        //Event Handler for USB Remove
        void Usb_DeviceRemoved()
        {
            // Reset before the update guard, so it happens even during a firmware update.
            deviceProgramming = (string)Application.Current.Resources["txt_None"];
            SwiCPxBtldr.deviceChange();
            SwiCpx.deviceChange();
            // Removals caused by a running firmware update are ignored, like insertions.
            if (UpdateControlPro.IsSelected == true && UpdateControlPRO == true)
            {
            }
            else
            {
                // If the device is now present in bootloader mode, the current screen is kept and
                // the window is not disabled.
                if (SwiCPxBtldr.isDeviceConnected())
                {
                    return;
                }
                mainWindow.IsEnabled = false;

                // The label first shows txt_None. If the firmware-update button is grayed, the
                // handler stops there; otherwise the label is cleared and the create-config screen
                // is shown.
                if (!SwiCpx.isConnected() || !SwiCPxBtldr.isDeviceConnected())
                {
                    SetLabel((string)Application.Current.Resources["txt_None"]);

                    if (grayButtons.Contains((string)Application.Current.Resources["btn_Firmware_UpdateControlPro"]))
                    {
                        mainWindow.IsEnabled = true;
                        return;
                    }

                    SetLabel(null);

                    ShowCreateConfigure();
                }
                mainWindow.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds an image brush from a path that may be relative or absolute; callers pass paths
        /// under Resources with either slash style.
        /// </summary>
        public ImageBrush FillBackground(string relativePath)
        {
            ImageBrush fill = new ImageBrush();
            fill.ImageSource = new BitmapImage(new Uri(relativePath, UriKind.RelativeOrAbsolute));
            return fill;
        }

        /// <summary>
        /// Returns only the first line of the file, or null for an empty file. Any read error shows
        /// a message box and also returns null.
        /// </summary>
        public string Readcolor(string path)
        {
            try
            {
                using (StreamReader myfile = new StreamReader(path))
                {
                    string linetext = myfile.ReadLine();
                    myfile.Close();
                    return linetext;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Puts the four menu icons in their plain state; callers then switch one to its hover
        /// image to mark the active menu.
        /// </summary>
        private void InitailButton1to4Color(string theme)
        {
            menu_Configbtn.Background = FillBackground(@"Resources\" + theme + "\\config-icon.png");
            menu_Firmwarebtn.Background = FillBackground(@"Resources\" + theme + "\\firmware-icon.png");
            menu_Supportbtn.Background = FillBackground(@"Resources\" + theme + "\\tech-icon.png");
            menu_Optionsbtn.Background = FillBackground(@"Resources\" + theme + "\\options-icon.png");
        }

        /// <summary>
        /// Puts all five configuration buttons in their plain state before one is marked active
        /// with the hover image.
        /// </summary>
        private void InitialButton11to16Color(string theme)
        {
            button11.Background = FillBackground(@"Resources\" + theme + "\\button-bg-double-line.png");
            button12.Background = FillBackground(@"Resources\" + theme + "\\button-bg-double-line.png");
            button13.Background = FillBackground(@"Resources\" + theme + "\\button-bg-double-line.png");
            button14.Background = FillBackground(@"Resources\" + theme + "\\button-bg-double-line.png"); 
            button15.Background = FillBackground(@"Resources\" + theme + "\\button-bg-double-line.png"); 
        }
        
        /// <summary>
        /// Applies the same background image to every screen grid of the tab control.
        /// </summary>
        private void TabControlGridColor(string bgPath)
        {
            MainMenuHolderGrid.Background= FillBackground(bgPath);
        
            PickDeviceGrid.Background = FillBackground(bgPath);
            ProgramModeGrid.Background = FillBackground(bgPath);
            ManualModeGrid.Background = FillBackground(bgPath);
            
            DefaultDIPScreenGrid.Background = FillBackground(bgPath);
            DefInstallationGrid.Background = FillBackground(bgPath);

            grdPickCustomizeButtons.Background = FillBackground(bgPath);
            grdDefaultButtonList.Background = FillBackground(bgPath);
            grdSuccessfulProg.Background = FillBackground(bgPath);

            ConfigureGrid1.Background = FillBackground(bgPath);
            ConfigureGrid2.Background = FillBackground(bgPath);
            ConfigureGrid3.Background = FillBackground(bgPath);
            ConfigureGrid4.Background = FillBackground(bgPath);
            ConfigureGrid5.Background = FillBackground(bgPath);
            DIPScreenGrid.Background = FillBackground(bgPath);
            
            InstallationGrid.Background = FillBackground(bgPath);
            grdCompletedProgramming.Background = FillBackground(bgPath);
            FirmwareGrid1.Background = FillBackground(bgPath);
            FirmwareGrid2.Background = FillBackground(bgPath);
            SupportGrid1.Background = FillBackground(bgPath);
            SupportGrid2.Background = FillBackground(bgPath);
            SupportGrid3.Background = FillBackground(bgPath);
            SupportGrid4.Background = FillBackground(bgPath);
            SupportGrid5.Background = FillBackground(bgPath);
            SupportGrid6.Background = FillBackground(bgPath);
            SupportGrid7.Background = FillBackground(bgPath);
            OptionGrid2.Background = FillBackground(bgPath);
            OptionGrid3.Background = FillBackground(bgPath);
            AboutGrid.Background = FillBackground(bgPath);
        }

        private void ThemeUpdate()
        {
            try
            {
                
                // If the read fails, themeColor is null; the concatenations then produce paths
                // with no folder name, e.g. Resources\\topbar_bg.png.
                themeColor = Readcolor(@"Resources/color.txt");
                stackpanel1.Background = FillBackground(@"Resources\" + themeColor + "\\topbar_bg.png");
                InitailButton1to4Color(themeColor);
                menu_Configbtn.Background = FillBackground(@"Resources\" + themeColor + "\\config-icon-hover.png");
                InitialButton11to16Color(themeColor);
                
                button11.Background = FillBackground(@"Resources\" + themeColor + "\\button-bg-double-line-hover.png");
                
                maingrid.Background = FillBackground(@"Resources\" + themeColor + "\\menuslider_bg.png");

                // Grid backgrounds are set only for "blue" and "black"; any other color name keeps
                // the grids' existing backgrounds.
                if (themeColor == "blue")
                {
                     TabControlGridColor("Resources/" + themeColor + "/bg.png");
                }
                
                if (themeColor == "black")
                {
               
                // The black theme can point to a custom background image through bgpath.txt; if
                // that file is missing or the path is null, the theme's own bg.png is used.
                string themeBGpath = Readcolor(@"Resources/bgpath.txt");
                if(File.Exists(themeBGpath))TabControlGridColor(themeBGpath);
                else TabControlGridColor("Resources/" + themeColor + "/bg.png");
                
                 }

                configRectangle1.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
                IIRectangle3.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
                //DIP Button
                DIPButton1.Background = FillBackground("Resources/DIP/button-up.png");
                // All twelve DIP buttons start in the up image, whatever the theme.
                DIPButton2.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton3.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton4.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton5.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton6.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton7.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton8.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton9.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton10.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton11.Background = FillBackground("Resources/DIP/button-up.png");
                DIPButton12.Background = FillBackground("Resources/DIP/button-up.png");
                
                DIPButtonBack.Background = FillBackground("Resources/DIP/back_btn.png");
                dipSWRect1.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
                // SW mapping screen

                configure5Rectangle1.Fill = FillBackground(@"Resources\SwcMapping\Label-1.png");
                // Every mapping button uses the same label image; the heading rectangle above uses
                // a different one.
                configure5Button2.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button3.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button4.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button5.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button6.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button7.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button8.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button9.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button10.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button11.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button12.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button13.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button14.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button15.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button16.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");
                configure5Button17.Background = FillBackground(@"Resources\SwcMapping\Label-2.png");

                // SW learn screen

                SWLearnButton1.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                // Learn buttons use one shared image, while skip and start use themed images.
                SWLearnButton2.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton3.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton4.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton5.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton6.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton7.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton8.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton9.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton10.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton11.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton12.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton13.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButton14.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
                SWLearnButtonSkip.Background = FillBackground(@"Resources\" + themeColor + "\\skip_btn.png");
                SWLearnButtonStart.Background = FillBackground(@"Resources\" + themeColor + "\\start_btn.png");

                //about panel
                aboutRectangle1.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
                aboutRectangle2.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
                aboutRectangle3.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
                aboutRectangle4.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
                aboutRectangle5.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
                aboutRectangle6.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
                aboutRectangle7.Fill = FillBackground("Resources/" + themeColor + "/heading_bg.png");
            }
            catch (Exception ex)
            {
                // Any failing image stops the rest of the theme assignments; the error is logged
                // and a resource message is shown over this window.
                WriteToLog("Issue loading GUI: " + ex.ToString());
                CustomMsg1.Show1((string)Application.Current.Resources["Message_issueLoadingGui"], (string)Application.Current.Resources["txt_OK"], this); 
            }
        }

        /// <summary>
        /// Sets the configuration menu button labels and which buttons and bars are visible.
        /// </summary>
        private void Button1Press()
        {
            // A leading space is added to each label text.
            button11.Content = " " + (string)Application.Current.Resources["btn_Config_CreateVehicleConfig"];
            button12.Content = " " + (string)Application.Current.Resources["btn_Config_LoadSavedConfig"];
            button13.Content = " " + (string)Application.Current.Resources["btn_Config_ManualMode"];

            // Only the first three configuration buttons stay visible; buttons 14 and 15 and the
            // last three bars are hidden.
            button13.Visibility = Visibility.Visible;
            button14.Visibility = Visibility.Hidden;
            button15.Visibility = Visibility.Hidden;

            barRectangle4.Visibility = Visibility.Hidden;
            barRectangle5.Visibility = Visibility.Hidden;
            barRectangle6.Visibility = Visibility.Hidden;
        }

        public string getProductLabel()
        {
            // Returns whatever the device label currently shows, which SetLabel and the USB
            // handlers change.
            return lbldevConnected.Text; 
        }

        public void StartSilentAppUpdateCheck()
        {
            try
            {
                // Blocks the calling thread for 3 seconds before starting the updater.
                Thread.Sleep(3000);
                string updaterPath = Environment.CurrentDirectory + @"\updater.exe";
                // Starts updater.exe from the current directory with its check arguments; Close
                // releases the process handle without waiting for it to exit.
                Process updaterProcess = System.Diagnostics.Process.Start(updaterPath, "/checknow -minuseractions");
                updaterProcess.Close();
                WriteToLog("App Checked for Updates.");
            }
            catch
            {
                // Any failure, such as a missing updater.exe, is only logged.
                WriteToLog("App Update Check Failed.");
            }
        }

        /// <summary>
        /// Only the dordevia build picks a dictionary by language setting. Every other build loads
        /// DictionaryPAC and leaves AppLanguage empty, so its cars and radios requests carry an
        /// empty language value.
        /// </summary>
        public void ChangeResourceFile()
        {
            string neededDictionaryFile = "";
            bool isEnglish = false;

            List<string> installedLanguages = new List<string>();

            if (isDordevia)
            {
                // The language code comes from user settings and is also stored in AppLanguage for
                // web requests.
                string appLang = Properties.Settings.Default.language;
                AppLanguage = appLang;
                switch (appLang)
                {

                    // en, en-GB, en-US and any unlisted code all load the English Dordevia
                    // dictionary.
                    case "en-GB":
                    case "en": neededDictionaryFile = @"/Resources/Styles/DictionaryDordevia.xaml";
                        break;
                    case "en-US": neededDictionaryFile = @"/Resources/Styles/DictionaryDordevia.xaml";
                        break;
                    case "fr": neededDictionaryFile = @"/Resources/Styles/DictionaryDordevia_french.xaml";
                        break;
                    case "de": neededDictionaryFile = @"/Resources/Styles/DictionaryDordevia_german.xaml";
                        break;
                    case "it": neededDictionaryFile = @"/Resources/Styles/DictionaryDordevia_italian.xaml";
                        break;
                    case "es": neededDictionaryFile = @"/Resources/Styles/DictionaryDordevia_spanish.xaml";
                        break;
                    default: neededDictionaryFile = @"/Resources/Styles/DictionaryDordevia.xaml";
                        isEnglish = true;
                        break;
                }
            }

            else
            {
                
                neededDictionaryFile = @"/Resources/Styles/DictionaryPAC.xaml";
            }

            // Relative URI to a compiled XAML resource dictionary in this assembly.
            Uri resourceLocater = new Uri(neededDictionaryFile, UriKind.Relative);

            ResourceDictionary resourceDictionary = System.Windows.Application.LoadComponent(resourceLocater) as ResourceDictionary;

            // Clearing then adding swaps every string resource, so each later
            // (string)Application.Current.Resources lookup reads the new dictionary.
            System.Windows.Application.Current.Resources.MergedDictionaries.Clear();

            System.Windows.Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);

            // Also called again at the end of the constructor.
            sizeMainMenuButtons();
        }
        #endregion

        #region MainWindow
        public MainWindow()
        {
            // Only the exact lowercase value selects the alternate web service path and the
            // dordevia dictionaries; any other value uses the default path.
            manufacturer = Properties.Settings.Default.manufacturer;
            if (manufacturer == "dordevia") // MUST BE TYPED ALL LOWERCASE!!!!
            {
                globalWebPage = Properties.Settings.Default.webService + "controlpro_eu/webservices_prod/controlpro.php?client=pc&message=";
                globalWebPagedir = Properties.Settings.Default.webService + "controlpro_eu/webservices_prod/";
                isDordevia = true;
            }
            else
            {
                globalWebPage = Properties.Settings.Default.webService + "controlpro/webservices_prod/controlpro.php?client=pc&message=";
                globalWebPagedir = Properties.Settings.Default.webService + "controlpro/webservices_prod/";
                isDordevia = false;
            }

            UpdateNext = false;
            isWindowLoaded = false;
            WriteToLog("ControlPro App started.");

            // The dictionary is loaded before the folder check so that the error message below can
            // come from resources.
            ChangeResourceFile();

            // Both the Resources folder and one known image must exist. Otherwise the app shuts
            // down and the constructor returns, so InitializeComponent never runs.
            if (!Directory.Exists(Environment.CurrentDirectory + @"\Resources") ||
                !File.Exists(Environment.CurrentDirectory + @"/Resources/blue/firmware_holder.png"))
            {
                WriteToLog("Issue loading GUI: Resources folder not found in " + System.Environment.CurrentDirectory + @"\Resources");
                MessageBox.Show((string)Application.Current.Resources["Message_issueLoadingGui"]);
                Application.Current.Shutdown();
                return;
            }

            // Both device objects exist before any USB handler can use them.
            SwiCPxBtldr = new Bootloader();

            SwiCpx = new SwiProLib.SwiPro();

            Console.WriteLine("Splash Screen...");
            // display splash window here
            splashScreen = new SplashWindow();
            splashScreen.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            splashScreen.Show();

            // Both endpoints are probed before either download starts; if either probe fails, a
            // no-internet message appears over the splash window.
            if (CheckForInternetConnection(globalWebPage + "cars") && CheckForInternetConnection(globalWebPage + "radios"))
            {
                try
                {
                    using (System.Net.WebClient client = new System.Net.WebClient())
                    {
                        // For example, with AppLanguage "fr" the request is globalWebPage +
                        // "cars&language=fr".
                        webCarData = client.DownloadString(globalWebPage + "cars&language="+AppLanguage );
                        webRadioData = client.DownloadString(globalWebPage + "radios&language="+AppLanguage );
                    }
                }
                catch (System.Exception)
                {
                    // If the radios download throws after the cars download succeeded, webCarData
                    // keeps its text while webRadioData stays null.
                    CustomMsg1.Show1((string)Application.Current.Resources["Error_NoInternet"], (string)Application.Current.Resources["txt_OK"], splashScreen);
                }
            }
            else
            {
                CustomMsg1.Show1((string)Application.Current.Resources["Error_NoInternet"], (string)Application.Current.Resources["txt_OK"], splashScreen); 
            }
            
            Console.WriteLine("CheckForInternetConnection...");
            
            // A general connectivity check that removes the support-related labels from the grayed
            // list, one label at a time.
            if (CheckForInternetConnection("http://www.google.com"))
            {
                if (grayButtons.Contains("Submit Support Ticket")) grayButtons.Remove("Submit Support Ticket");
                if (grayButtons.Contains("Live Support")) grayButtons.Remove("Live Support");
                if (grayButtons.Contains("Search")) grayButtons.Remove("Search");
                if (grayButtons.Contains("Wiring Diagrams")) grayButtons.Remove("Wiring Diagrams");
                if (grayButtons.Contains("Product Videos")) grayButtons.Remove("Product Videos");
                if (grayButtons.Contains("Product User Manuals")) grayButtons.Remove("Product User Manuals");
            }

            // WMI query for the OS name; only the first result is read.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");

            string caption = String.Empty;

            foreach (ManagementObject os in searcher.Get())
            {
                caption = os["Caption"].ToString();
                break;
            }
            // Substring match, so a caption for Windows 8.1 also triggers the warning.
            if (caption.Contains("Microsoft Windows 8") || caption.Contains("Microsoft Windows 10"))
            {
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_Windows8"], (string)Application.Current.Resources["txt_OK"], splashScreen);
            }

            // The splash closes before the window's controls are built.
            splashScreen.Close();

            // Controls exist only after this, so every call that touches them, including
            // Usb_DeviceAdded, must come later.
            InitializeComponent();

            Console.WriteLine("finished initialize...");

            // Windows Forms timer with a 5000 ms interval that starts disabled; it drives
            // startNextUpdateTimer_Tick.
            startNextUpdateTimer = new System.Windows.Forms.Timer();
            startNextUpdateTimer.Interval = 5000;
            startNextUpdateTimer.Tick += new EventHandler(startNextUpdateTimer_Tick);
            startNextUpdateTimer.Enabled = false;

            BrushConverter bc = new BrushConverter();
            lblConfig.Foreground = (Brush)bc.ConvertFrom("#0076b2");

            // The progress list holds only bar1, with a 0–100 range.
            pBarList = new List<ProgressBar>();
            pBarList.Add(bar1);
            bar1.Minimum = 0;
            bar1.Maximum = 100;

            


            // Handles a device that is already attached at startup; a running device is checked
            // before bootloader mode. For bootloader mode, runDevice(0) is called again after the
            // handler.
            if (SwiCpx.isConnected())
            {
                Usb_DeviceAdded();
            }
            else if (SwiCPxBtldr.isDeviceConnected())
            {
                Usb_DeviceAdded();
                SwiCPxBtldr.runDevice(0);
            }

            // Picks the first tab shown: dordevia goes to create-config, other builds go to the
            // device picker.
            if (isDordevia)            
                ShowCreateConfigure();
            else
                PickDevice.IsSelected = true;
            


            Console.WriteLine("finished main...");
            // Runs again now that the controls have been created.
            sizeMainMenuButtons();
        }

        #endregion
    }
}
