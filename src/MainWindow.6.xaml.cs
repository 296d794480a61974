/*
 * Lays out the main window's top menu for the saved language, shows which unit is attached, and on
 * load picks the first screen from the configuration values SwiCpx reports. Window_Loaded calls
 * ThemeUpdate and SetLabel first. It then reads vehDIP, radioDIP and the UMS configuration bytes
 * to choose between manual mode, the mapping screen and the create-config screen. After that it
 * enables or dims buttons from the shared grayButtons list, starts a background update check and
 * sizes the menu. The pick, mapping, wiring and manual-mode handlers read and write the same
 * fields (deviceProgramming, radiomake1, grayButtons, themeColor), so a value set in one handler
 * is what a later screen shows. grayButtons holds resource strings naming buttons to show
 * disabled, and several methods add, remove and test entries in it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Threading;


namespace ControlPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Menu Animation/Logic

        /// <summary>
        /// Builds margins and widths in locals that start at the defaults on every call, overrides
        /// some of them per language, then writes all of them to the controls. A later call with a
        /// different language therefore also restores defaults that an earlier call changed. Any
        /// exception in the body is caught and discarded.
        /// </summary>
        public void sizeMainMenuButtons()
        {
            try
            {
                // The controls are null until the XAML content is built, so an early call does
                // nothing instead of throwing.
                if (menu_Firmwarebtn == null)
                    return;
                // default settings
                Thickness menu_Configbtn_margin = new System.Windows.Thickness(9, 19, 0, 0);
                // Only the horizontal offset differs between buttons; every button sits 19 from
                // the top and every label 64.
                Thickness menu_Supportbtn_margin = new System.Windows.Thickness(146, 19, 0, 0);
                Thickness menu_Optionsbtn_margin = new System.Windows.Thickness(213, 19, 0, 0);
                Thickness menu_Firmwarebtn_margin = new System.Windows.Thickness(77, 19, 0, 0);
                //label settings
                Thickness lblFirmware_margin = new System.Windows.Thickness(72, 64, 0, 0);
                Thickness lblSupport_margin = new System.Windows.Thickness(146, 64, 0, 0);
                Thickness lblOptions_margin = new System.Windows.Thickness(214, 64, 0, 0);
                //width of the labels
                int lblSupportwidth = 62;
                int lblOptionwidth = 62;
                int lblFirmwidth = 62;
                int lblConfigwidth= 62;

                // update margins and sizes if not english
                switch (ControlPro.Properties.Settings.Default.language)
                {
                    // The English codes keep every default value.
                    case "en-GB":
                    case "en":
                    case "en-US":
                        break;
                    // French widens the Firmware label from 62 to 98 and moves it left from 72 to
                    // 62. The Options button ends at 218, because the second assignment below
                    // replaces the 213 set first.
                    case "fr":
                        lblFirmwidth = 98;
                        menu_Supportbtn_margin = new System.Windows.Thickness(158, 19, 0, 0);
                        menu_Optionsbtn_margin = new System.Windows.Thickness(213, 19, 0, 0);
                        menu_Firmwarebtn_margin = new System.Windows.Thickness(84, 19, 0, 0);
                        lblFirmware_margin = new System.Windows.Thickness(62, 64, 0, 0);
                        lblSupport_margin = new System.Windows.Thickness(156, 64, 0, 0);
                        lblOptions_margin = new System.Windows.Thickness(220, 64, 0, 0);
                        menu_Optionsbtn_margin = new System.Windows.Thickness(218, 19, 0, 0);
                        break;
                    // German moves the Config button from 9 to 18 and widens its label to 78. The
                    // Support button and label keep their defaults.
                    case "de":
                        menu_Configbtn_margin = new System.Windows.Thickness(18, 19, 0, 0);
                        lblConfigwidth = 78;
                        menu_Firmwarebtn_margin = new System.Windows.Thickness(87, 19, 0, 0);
                        lblFirmware_margin = new System.Windows.Thickness(82, 64, 0, 0);
                        lblOptions_margin = new System.Windows.Thickness(205, 64, 0, 0);
                        break;
                    // Italian assigns the Support button its default margin, so its layout matches
                    // English. "es" and any unknown code also keep all defaults.
                    case "it":
                        menu_Supportbtn_margin = new System.Windows.Thickness(146, 19, 0, 0);
                        break;
                    case "es":
                        break;
                    default:
                        break;
                }

                // lblConfig gets only a width here. Its margin is left as set in XAML.
                menu_Firmwarebtn.Margin = menu_Firmwarebtn_margin;
                menu_Optionsbtn.Margin = menu_Optionsbtn_margin;
                menu_Supportbtn.Margin = menu_Supportbtn_margin;
                menu_Configbtn.Margin = menu_Configbtn_margin;
                lblFirmware.Margin = lblFirmware_margin;
                lblSupport.Margin = lblSupport_margin;
                lblConfig.Width = lblConfigwidth;
                lblFirmware.Width = lblFirmwidth;
                lblOption.Margin = lblOptions_margin;
                lblSupport.Width = lblSupportwidth;
                lblOption.Width = lblOptionwidth;
            }
            catch (Exception ex)
            { string err = ex.ToString();
            }
        }

        /// <summary>
        /// Picks the text of lbldevConnected and the image of imgDevConnected. A non-null
        /// setProduct skips both connection queries and is shown as given, even when a unit is
        /// attached. With no argument, a SwiCpx connection wins over SwiCPxBtldr, then
        /// deviceProgramming, then the txt_None resource.
        /// </summary>
        public void SetLabel(string setProduct = null)
        {
            // part stays empty unless one of the two connection branches runs. The image test
            // below reads it.
            string part = "";
            if (SwiCpx.isConnected() && setProduct == null)
            {
                // As with the other SwiCpx queries in this file, StartBackgroundWorkerThread is
                // called before the read.
                SwiCpx.StartBackgroundWorkerThread();
                part = SwiCpx.getProductName();
                lbldevConnected.Text = part;
            }
            else if (SwiCPxBtldr.isDeviceConnected() && setProduct == null)//firmware is connected
            {
                SwiCPxBtldr.StartBackgroundWorkerThread();
                part = SwiCPxBtldr.getProductName();
                lbldevConnected.Text = part;
                // For example, a product name "X" read while RecoveryModeActive is true shows as
                // "X (Recovery)".
                if (RecoveryModeActive)
                {
                    lbldevConnected.Text += " (Recovery)";
                }
            }
            else if (isDordevia && setProduct != null)
                lbldevConnected.Text = setProduct;
            else if (setProduct != null && useRadioPartConfig)
                lbldevConnected.Text = setProduct;
            else if (setProduct != null)
                lbldevConnected.Text = setProduct;
            else if (!string.IsNullOrEmpty(deviceProgramming))
                lbldevConnected.Text = deviceProgramming;
            else
                lbldevConnected.Text = (string)Application.Current.Resources["txt_None"];
            // The image is chosen separately from the text. Recovery mode wins first. Next comes a
            // SwiCpx connection whose name does not contain the txt_None text, then any
            // SwiCPxBtldr connection. Otherwise the "no" image is shown.
            if (RecoveryModeActive)
            {
                imgDevConnected.Source = new BitmapImage(new Uri("/ControlPro;component/Resources/blue/recoverymodeactive.png", UriKind.Relative));
            }
            else if (!part.ToLower().Contains((string)Application.Current.Resources["txt_None"]) && SwiCpx.isConnected())
                imgDevConnected.Source = new BitmapImage(new Uri("/ControlPro;component/Resources/blue/deviceconnected_yes.png", UriKind.Relative));
            else if (SwiCPxBtldr.isDeviceConnected())//firmware is plugged in
                imgDevConnected.Source = new BitmapImage(new Uri("/ControlPro;component/Resources/blue/deviceconnected_yes.png", UriKind.Relative));
            else
                imgDevConnected.Source = new BitmapImage(new Uri("/ControlPro;component/Resources/blue/deviceconnected_no.png", UriKind.Relative));
        }

        /// <summary>
        /// Runs once when the window loads. Without a SwiCpx connection it only adds entries to
        /// grayButtons. With one, it runs the firmware check and then chooses a screen from the UMS
        /// and DIP values. The early returns at the manual-mode branches skip everything after
        /// them, including the update thread, menu sizing and setting isWindowLoaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // isWindowLoaded becomes true only at the end of this method. It stays false when one
            // of the early returns is taken.
            isWindowLoaded = false;
            //load theme
            ThemeUpdate();
            // 10 is a placeholder that the reads below replace only in the vehDIP == 0xFF branch.
            // On other paths the later checks see 10, which is neither "0" nor 0xFF. So the block
            // below treats the configuration as available and disables button14, because 10 !=
            // 0xFF and 10 != 0x00.
            byte vehConfig = 10;
            byte radioConfig = 10;
            SetLabel();
            if (SwiCpx.isConnected())
            {
                // The update check can run while the unit is unplugged, so the connection is
                // tested again right after it.
                checkForUpdate(false, true);
                if (!SwiCpx.isConnected()) //check if the device was disconnected during the firmware update check
                {
                    return;
                }
                SwiCpx.StartBackgroundWorkerThread();
                // Fills the vehDIP and radioDIP fields through ref.
                SwiCpx.USB_getCurrentDipSwitches(ref vehDIP, ref radioDIP);//This will only obtain the veh and radio configs. If the device is not brand new, it will be 255. I it is new, it will be 0;
                button11.IsEnabled = true;//create config saved config and manual buttons should be enabled
                button12.IsEnabled = true;
                button13.IsEnabled = true;
                button14.IsEnabled = false;//disable the Saved Config button in the vehicle screen if the device is programmed
                button15.IsEnabled = false;//disable the Manual Config button in the vehicle screen if the device is programmed
                //set 100% opacity on buttons
                button11.Opacity = 1;
                button12.Opacity = 1;
                button13.Opacity = 1;
                button14.Opacity = 1;
                button15.Opacity = 1;
                SwiCpx.StartBackgroundWorkerThread();//start the ASynch processing to check if the device is plugged in
                //read the dip switches from the box endpoint 2
                if (SwiCpx.UMS_getVehicleConfig().ToString() == "0")//0=No Vehicle configuration; 255=Vehicle Configuration available
                {
                    button11.Background = FillBackground(@"Resources\" + themeColor + @"\button-bg-double-line.png");
                    button11.IsEnabled = true;
                    button11.Opacity = 1;
                    button12.Background = FillBackground(@"Resources\" + themeColor + @"\button-bg-double-line.png");
                    button12.IsEnabled = false;
                    button12.Opacity = 0.5;
                    button13.Background = FillBackground(@"Resources\" + themeColor + @"\button-bg-double-line.png");
                    button13.IsEnabled = false;
                    button13.Opacity = 0.5;
                    ManualMode();
                    return;
                }
                else if (vehDIP == 0xFF) //shows if this is a vehicle with configurations (vehicle setting = 51 or FF; radio setting = 204 or 0xCC)
                {
                    InitailButton1to4Color(themeColor);
                    InitialButton11to16Color(themeColor);
                    Button1Press();//reset the top level buttons based on the theme
                    SwiCpx.StartBackgroundWorkerThread();
                    vehConfig = SwiCpx.UMS_getVehicleConfig();//0=No Vehicle configuration; 255=Vehicle Configuration available
                    SwiCpx.StartBackgroundWorkerThread();
                    radioConfig = SwiCpx.UMS_getRadioConfig();//0=No Radio configuration; 250,15=Radio Configuraiton available
                    // Three outcomes. A vehicle config of 0 opens manual mode. A non-255 vehicle
                    // config with a non-zero radio config opens mapping. Anything else, such as
                    // 255 or a zero radio config, opens create-config.
                    if (vehConfig.ToString() == "0")
                    {
                        button14.Background = FillBackground(@"Resources\" + themeColor + @"\button-bg-double-line-hover.png");
                        ManualMode();
                    }
                    else if (vehConfig != 0xFF && radioConfig != 0x00)
                    {
                        menu_Configbtn.Background = FillBackground(@"Resources\" + themeColor + @"\config-icon-hover.png");
                        button13.Background = FillBackground(@"Resources\" + themeColor + @"\button-bg-double-line-hover.png");
                        MappingScreenTrigger();
                        SWMapping.IsSelected = true;
                        WriteToLog("Mapping screen is selected based on UMS. DIP=255");
                        button14.IsEnabled = false;
                        button14.Opacity = 0.5;
                    }
                    else
                    {
                        menu_Configbtn.Background = FillBackground(@"Resources\" + themeColor + @"\config-icon-hover.png");
                        button11.Background = FillBackground(@"Resources\" + themeColor + @"\button-bg-double-line-hover.png");
                        ShowCreateConfigure();
                        WriteToLog("Create Config screen is selected. DIP=255");
                    }

                }
                else
                {
                    // A vehDIP of 0 opens manual mode, then dims each of buttons 11 to 13 whose
                    // resource text is listed in grayButtons. button13 is also explicitly
                    // re-enabled when it is not listed.
                    if (vehDIP == 0x00) //this is a brand new device
                    {
                        ManualMode();
                        if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_CreateVehicleConfig"]))
                        {
                            button11.IsEnabled = false;
                            button11.Opacity = 0.5;
                        }
                        if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_LoadSavedConfig"]))
                        {
                            button12.IsEnabled = false;
                            button12.Opacity = 0.5;
                        }
                        if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_ManualMode"]))
                        {
                            button13.IsEnabled = false;
                            button13.Opacity = 0.5;
                        }
                        else
                        {
                            button13.IsEnabled = true;
                            button13.Opacity = 1;
                        }
                        WriteToLog("Learning screen is selected.DIP=0");
                        return;
                    }
                    else if (vehDIP != 0x00 && vehDIP != 0xFF && radioDIP != 0x00)//this is a programmed updated device skip the DIP screen
                    {
                        InitailButton1to4Color(themeColor);
                        InitialButton11to16Color(themeColor);
                        menu_Configbtn.Background = FillBackground(@"Resources\" + themeColor + @"\config-icon-hover.png");
                        button13.Background = FillBackground(@"Resources\" + themeColor + @"\button-bg-double-line-hover.png");
                        SWMapping.IsSelected = true;
                        MappingScreenTrigger();
                        WriteToLog("Mapping screen is selected based on DIP switches.");
                        button14.IsEnabled = false;
                        button14.Opacity = 0.5;
                    }
                }
            }
            else
            {
                // The Contains check keeps the entry from being added twice across loads.
                WriteToLog("ControlPro is not connected when app starts. Default to Create Config screen.");
                if (!grayButtons.Contains((string)Application.Current.Resources["btn_Config_LoadSavedConfig"])) grayButtons.Add((string)Application.Current.Resources["btn_Config_LoadSavedConfig"]);
            }

            // The connection state is read again, because it can differ from the start of the
            // method.
            if (SwiCpx.isConnected())
            {
                menu_Firmwarebtn.IsEnabled = true;
                menu_Firmwarebtn.Opacity = 1;
                lblFirmware.Opacity = 1;
                //handle buttons
                if (vehConfig.ToString() == "0") //config not availabe
                {
                    if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_LoadSavedConfig"]))
                    {
                        button12.IsEnabled = false;
                        button12.Opacity = 0.5;
                    }
                }
                else //config available
                {
                    if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_LoadSavedConfig"]))
                    {
                        button12.IsEnabled = true;
                        button12.Opacity = 1;
                    }
                }
                // button14 is enabled for a vehicle config of 0 and disabled for the mapping
                // condition. A value of 255 leaves it as set above.
                if (vehConfig.ToString() == "0")
                {
                    button14.IsEnabled = true;
                    button14.Opacity = 1;
                }
                else if (vehConfig != 0xFF && radioConfig != 0x00)
                {
                    button14.IsEnabled = false;
                    button14.Opacity = 0.5;
                }
            }
            else if (SwiCPxBtldr.isDeviceConnected())
            {
                menu_Firmwarebtn.IsEnabled = true;
                menu_Firmwarebtn.Opacity = 1;
                lblFirmware.Opacity = 1;
                //handle buttons
                if (!grayButtons.Contains((string)Application.Current.Resources["btn_Config_ManualMode"])) grayButtons.Add((string)Application.Current.Resources["btn_Config_ManualMode"]);
                if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_LoadSavedConfig"]))
                {
                    button12.IsEnabled = false;
                    button12.Opacity = 0.5;
                }
                if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_ManualMode"]))
                {
                    button13.IsEnabled = false;
                    button13.Opacity = 0.5;
                }
            }
            else
            {
                menu_Firmwarebtn.IsEnabled = false;
                menu_Firmwarebtn.Opacity = 0.5;
                lblFirmware.Opacity = 0.5;
                if (!grayButtons.Contains((string)Application.Current.Resources["btn_Firmware_UpdateControlPro"])) grayButtons.Add((string)Application.Current.Resources["btn_Firmware_UpdateControlPro"]);
                if (!grayButtons.Contains((string)Application.Current.Resources["btn_Config_ManualMode"])) grayButtons.Add((string)Application.Current.Resources["btn_Config_ManualMode"]);
                if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_LoadSavedConfig"]))
                {
                    button12.IsEnabled = false;
                    button12.Opacity = 0.5;
                }
                if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_ManualMode"]))
                {
                    button13.IsEnabled = false;
                    button13.Opacity = 0.5;
                }
            }
            // These support entries are added by literal English text, not by resource lookup.
            if (!CheckForInternetConnection("http://www.google.com"))
            {
                grayButtons.Add("Submit Support Ticket");
                grayButtons.Add("Live Support");
                grayButtons.Add("Search");
                grayButtons.Add("Wiring Diagrams");
                grayButtons.Add("Product Videos");
                grayButtons.Add("Product User Manuals");
            }
            //check if the language is saved
            if (isDordevia)
            {
                string language = ControlPro.Properties.Settings.Default.language;
                if (string.IsNullOrEmpty(language))
                {
                    bool results = CustomMsg1.Show1((string)Application.Current.Resources["language_Message"], (string)Application.Current.Resources["txt_OK"], this);
                    if (results)
                    {
                        ShowAbout();
                    }
                }
            }
            //check for the application's updates on a background thread
            System.Threading.Thread backThread60 = new System.Threading.Thread(StartSilentAppUpdateCheck);
            backThread60.Start();
            // Sizing runs after all screen and button choices, using the language saved in
            // settings at this point.
            sizeMainMenuButtons();//size the main navigation buttons
            isWindowLoaded = true;

            // The firmware update starts only after the window is marked loaded.
            if (UpdateNext) updateFirmware(0);
        }


        /// <summary>
        /// One BrushConverter is reused, so all four menu labels get the same opaque white.
        /// </summary>
        private void changeMenuTextColor()
        {
            BrushConverter bc = new BrushConverter();
            this.lblConfig.Foreground = (Brush)bc.ConvertFrom("#FFFFFFFF");//makes the text Config/Firmware white
            this.lblFirmware.Foreground = (Brush)bc.ConvertFrom("#FFFFFFFF");//makes the text Config/Firmware white
            this.lblSupport.Foreground = (Brush)bc.ConvertFrom("#FFFFFFFF");//makes the text Contact Support/ Options white
            this.lblOption.Foreground = (Brush)bc.ConvertFrom("#FFFFFFFF");//makes the text Options white
        }

        #endregion Menu Animation/Logic

        #region Programming Progress Logic
        /// <summary>
        /// A connected unit on a non-Dordevia build always labels itself, whatever button was
        /// pressed. Otherwise the button name decides: "Cp2" or "Cp5".
        /// </summary>
        private void PickDevice_Click(object sender, RoutedEventArgs e)
        {
            // The handler expects a Button sender. whatbtn is its XAML Name, matched by substring
            // below.
            Button btnpicked = sender as Button;
            string whatbtn = btnpicked.Name;
            // universalRoute is reset on every pick and set again only on the Dordevia "Cp2" path.
            universalRoute = false;
            // getProductLabel supplies the stored name. SetLabel is then called with no argument,
            // so it reads the live connection instead.
            if (SwiCpx.isConnected() && !isDordevia)//get the part number from the device
            {
                deviceProgramming = getProductLabel();
                SetLabel();
            }
            else if (whatbtn.Contains("Cp2"))
            {
                if (!isDordevia)
                {
                    deviceProgramming = (string)Application.Current.Resources["Device1"];
                    SetLabel((string)Application.Current.Resources["Device1"]);
                }
                else
                {
                    universalRoute = true;
                    if (SwiCpx.isConnected())
                    {
                        deviceProgramming = getProductLabel();
                        SetLabel();
                    }
                    else if (universal.part_list.ElementAtOrDefault(0) != null)
                    {
                        PartNameDordevia = universal.part_list[0].partnumber;
                        SetLabel(universal.part_list[0].partnumber);
                    }
                    else
                    {
                        PartNameDordevia = (string)Application.Current.Resources["Device1"];
                        SetLabel((string)Application.Current.Resources["Device1"]);
                    }
                }
            }
            else if (whatbtn.Contains("Cp5"))
            {
                deviceProgramming = (string)Application.Current.Resources["Device2"];
                if (isDordevia)
                {
                    if (vehiclespecific.part_list.ElementAtOrDefault(0) != null)
                    {
                        PartNameDordevia = vehiclespecific.part_list[0].partnumber;
                        SetLabel(vehiclespecific.part_list[0].partnumber);
                    }
                    else
                    {
                        PartNameDordevia = (string)Application.Current.Resources["Device2"];
                        SetLabel((string)Application.Current.Resources["Device2"]);
                    }
                }
                else
                    SetLabel((string)Application.Current.Resources["Device2"]);
            }
            // When a product is known, ManualMode is removed from grayButtons. button13 is
            // re-enabled only if its content is a single leading space followed by the
            // txt_ManualMode text, for example " Manual".
            if (getProductLabel() != (string)Application.Current.Resources["txt_None"])
            {
                if (grayButtons.Contains((string)Application.Current.Resources["txt_ManualMode"]))
                {
                    grayButtons.Remove((string)Application.Current.Resources["txt_ManualMode"]);
                    if (button13.Content.ToString() == " " + (string)Application.Current.Resources["txt_ManualMode"])
                    {
                        button13.IsEnabled = true;
                        button13.Opacity = 1;
                    }
                }
            }
            // A Dordevia build with a connected unit skips the programming screen.
            if (isDordevia && SwiCpx.isConnected())
                ShowSuccessProg();
            else
                ProgramMode.IsSelected = true;
        }
        /// <summary>
        /// Any deviceProgrammingMode other than "Computer", including null, goes back to the DIP
        /// screen.
        /// </summary>
        private void PickCustomizeButtonsBack_click(object sender, RoutedEventArgs e)
        {
            if (deviceProgrammingMode == "Computer")
                SuccessfulProg.IsSelected = true;
            else
                DIPScreen.IsSelected = true;
        }
        #endregion  Programming Progress Logic

        #region Mapping logic

        /// <summary>
        /// Builds the mapping screen from webCarDIP and webRadioDIP, resets the menu colours and
        /// fills the vehicle and radio captions. Any exception is logged and reported in a message,
        /// and the cursor returns to the arrow on both paths.
        /// </summary>
        private void buttonmappingshow_click(object sender, RoutedEventArgs e)
        {
            try
            {
                WriteToLog("DIP screen next button is pressed.");
                MappingScreenTrigger4(webCarDIP, webRadioDIP);
                InitailButton1to4Color(themeColor);
                InitialButton11to16Color(themeColor);
                menu_Configbtn.Background = FillBackground(@"Resources\" + themeColor + @"\config-icon-hover.png");
                Button1Press();
                SWMapping.IsSelected = true;
                WriteToLog("Mapping screen is selected.");
                string top = "";
                // With a radio replacement part, the vehicle line shows that part instead of the
                // year, make and model. The mark is added only on Dordevia builds, e.g. "Vehicle :
                // year  make  model  mark  option".
                if (useRadioPartConfig)
                    top = (string)Application.Current.Resources["txt_Vehicle"] + " : " + radioReplacementPart;
                else
                {
                    // Double spaces separate the fields. An empty field leaves a run of spaces in
                    // the caption.
                    top = (string)Application.Current.Resources["txt_Vehicle"] + " : " + year1 + "  " + make1 + "  " + model1;
                    if (isDordevia) top += "  " + mark1;
                    top += "  " + option1;
                }
                VehicleLabel.Content = top;
                // radiomake1 is shown as stored, with nothing added when it is empty.
                RadioLabel.Content = (string)Application.Current.Resources["txt_Radio"] + " : " + radiomake1;
                this.Cursor = Cursors.Arrow;
            }
            catch (Exception er)
            {
                WriteToLog("Exception found, button mapping " + er.ToString());
                CustomMsg1.Show1((string)Application.Current.Resources["txt_ErrorRendering"], (string)Application.Current.Resources["txt_OK"], this);
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Opens the installation page in InstallationWeb. The reachability test uses the
        /// year1/make1/model1 fields. The page URL itself is built from the year2/make2/model2
        /// fields plus the language.
        /// </summary>
        private void wiringshow_click(object sender, RoutedEventArgs e)
        {
            // On Dordevia builds the product is the fixed text "CP2-UNI", not the connected unit's
            // label.
            string product = "";
            if (isDordevia)
                product = "CP2-UNI";
            else
                product = getProductLabel();
            if (CheckForInternetConnection(globalWebPage + "installation&product=" + product + "&radio=" + radiomake1 + "&make=" + make1 + "&model=" + model1 + " &year=" + year1 + "&mark=" + mark1 + "&option=" + option1))// check internet
            {
                // Process start failures are swallowed, so the page still loads if these launches
                // fail.
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    Process.Start(startInfo);
                    startInfo.FileName = "rundll32.exe";
                    startInfo.Arguments = "InetCpl.cpl,ClearMyTracksByProcess 8";
                    startInfo.UseShellExecute = false;
                    Process.Start(startInfo);
                }
                catch (Exception) { }
                // With a radio replacement part, every vehicle field in the URL is blanked. Only
                // the URL-encoded part number is sent as product.
                if (useRadioPartConfig)
                {
                    mark2 = year2 = make2 = option2 = model2 = "";
                    product = HttpUtility.UrlEncode(radioReplacementPart);
                }
                // Only '&' is escaped to %26, so a value such as "A&B" stays one query parameter
                // as "A%26B". A null field becomes empty, while year2 and product (outside the
                // radio-part case) go in unescaped.
                string pattern = @"\&";// Regex matches the '&'
                Regex r = new Regex(pattern);
                string replaceModel2 = (model2 != null) ? r.Replace(model2, @"%26") : "";
                string replaceRadiomake1 = (radiomake1 != null) ? r.Replace(radiomake1, @"%26") : "";
                string replacemake2 = (make2 != null) ? r.Replace(make2, @"%26") : "";
                string replaceoption2 = (option2 != null) ? r.Replace(option2, @"%26") : "";
                string replaceCarMake2 = (mark2 != null) ? r.Replace(mark2, @"%26") : "";
                string url = globalWebPage + "installation&product=" + product + "&radio=" + replaceRadiomake1 + "&make=" + replacemake2 + "&model=" + replaceModel2 + " &year=" + year2 + "&mark=" + replaceCarMake2 + "&option=" + replaceoption2 + "&language=" + AppLanguage;
                InstallationWeb.Navigate(url);
                // backFlag records where the user came from: 1 for the mapping screen, 0 for
                // anywhere else.
                if (SWMapping.IsSelected)
                    backFlag = 1;
                else
                    backFlag = 0;
                InstallationScreen.IsSelected = true;
                WriteToLog("Installation screen is selected. Car detail: " + year1 + make1 + model1 + mark1 + option1 + radiomake1 + ".");
            }
            else
            {
                CustomMsg1.Show1((string)Application.Current.Resources["Error_InternetNA"], (string)Application.Current.Resources["txt_OK"], this);
            }
        }
        #endregion Mapping logic
        #region Manual Mode
        /// <summary>
        /// Opens the manual programming tab and fills the radio list from webRadioData. It then
        /// preselects a radio: from the server using radioDIP when SwiCpx is connected, otherwise
        /// from radiomake1. Only WebException is caught. Any other error propagates to the caller.
        /// </summary>
        private void ManualMode()
        {
            try
            {
                ManualProgMode.IsSelected = true;
                ManualModeButtonNext.Background = FillBackground(@"Resources/" + themeColor + "/next_btn.png");
                ManuModeRichText.Document = Strings.getManualMode();
                // webRadioData must be a JSON object whose "radios" member is an object. Its keys
                // become the list. For example, {"radios":{"A":1,"B":2}} gives [prompt, "A", "B"],
                // and index 0 is the prompt.
                if (webRadioData != null)
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Dictionary<string, object> d;
                    d = serializer.Deserialize<Dictionary<string, object>>(webRadioData);
                    List<string> radiolist = ((Dictionary<string, object>)d["radios"]).Keys.ToList();
                    radiolist.Insert(0, (string)Application.Current.Resources["txt_SelectRadio"]);
                    cb_ManualModeRadio.ItemsSource = radiolist;
                    cb_ManualModeRadio.SelectedIndex = 0;
                }
                if (SwiCpx.isConnected())
                {
                    string retRadio = null;
                    byte msb = 0;
                    // A radioDIP of 0 triggers a fresh read of the DIP switches. The vehicle byte
                    // goes into msb and is not used.
                    if (radioDIP == 0x00)
                    {
                        SwiCpx.StartBackgroundWorkerThread();
                        SwiCpx.USB_getCurrentDipSwitches(ref msb, ref radioDIP);//gets the radio
                    }
                    // A radioDIP of 0x0F is replaced by the UMS radio configuration, and the
                    // result is the value sent to the server.
                    if (radioDIP == 0x0F)
                    {
                        SwiCpx.StartBackgroundWorkerThread();
                        radioDIP = SwiCpx.UMS_getRadioConfig();
                    }
                    // The reachability test and the download both use radioDIP. The download also
                    // adds the language. The response's "radio" string selects the matching list
                    // entry when it is non-empty.
                    if (CheckForInternetConnection(globalWebPage + "radiofunctions&radiodipset=" + radioDIP))//is there internet?
                    {
                        string data;
                        using (System.Net.WebClient client = new System.Net.WebClient())
                            data = client.DownloadString(globalWebPage + "radiofunctions&radiodipset=" + radioDIP + "&language=" + AppLanguage);
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        Dictionary<string, object> d;
                        d = serializer.Deserialize<Dictionary<string, object>>(data);
                        retRadio = (string)d["radio"];
                        if (!string.IsNullOrEmpty(retRadio))
                            cb_ManualModeRadio.SelectedItem = retRadio;
                    }
                }
                else
                {
                    // With nothing attached, the radio chosen earlier on the radio screen is
                    // preselected.
                    if (!string.IsNullOrEmpty(radiomake1))
                        cb_ManualModeRadio.SelectedItem = radiomake1;
                }
            }
            catch (WebException ex)
            {CustomMsg1.Show1((string)Application.Current.Resources["Warning_NoCP2CarDataFound"], (string)Application.Current.Resources["txt_OK"], this);
                // The warning message is shown before the exception details are logged.
                WriteToLog("Error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Copies the radio-screen choice into radiomake1 first, so ManualMode can preselect it
        /// when no unit is attached. Recovery mode is switched off before entering manual mode.
        /// </summary>
        private void ManualProdModeShow_Click(object sender, RoutedEventArgs e)
        {
            if (cb_Radio.SelectedItem != null)
                radiomake1 = cb_Radio.SelectedItem.ToString();
            if (RecoveryModeActive)
            {
                SetRecoveryMode(false);
            }
            ManualMode();
        }
        private void ManualProdModeNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 0 is the "select radio" prompt inserted by ManualMode, so it counts as no
                // choice.
                if (cb_ManualModeRadio.SelectedIndex == 0 || cb_ManualModeRadio == null)
                {
                    CustomMsg1.Show1((string)Application.Current.Resources["Warning_RadioRequired"], (string)Application.Current.Resources["txt_OK"], this);
                    return;
                }
                // The stored radio text is read later by DefaultDips and the DIP screen.
                manualModeRadio = cb_ManualModeRadio.SelectedValue.ToString();
                DefaultDips();//this sets the sysAdvLex/sysFactLex and moves to the DIP screen
            }
            catch (Exception)
            { CustomMsg1.Show1((string)Application.Current.Resources["Error_InternetNA"], (string)Application.Current.Resources["txt_OK"], this); }
        }
        #endregion Manual Mode
    }
}
