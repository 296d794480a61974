/*
 * Runs part of the main window's wizard and menu flow: the default DIP screen, the default
 * installation page and button list, the four main menus, the About screen with its language
 * picker, and support ticket sending. Each menu handler writes localized captions into the shared
 * sub-buttons button11 to button14 and enables or greys them from the grayButtons list.
 * button11_Click and button12_Click then pick their action by comparing a button's caption with
 * the same resource strings, so a menu handler must set the captions before a sub-button is
 * clicked. The device object SwiCpx is shared by the DIP, create-config and About paths, and the
 * support ticket path reads and rewrites the local log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using ControlPro.Properties;

namespace ControlPro
{
    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Selects the default DIP tab, fills its labels, asks the server for the default
        /// configuration, shows all twelve switch images up and then turns buttons 9 to 12 down
        /// from the low four bits of webRadioDIP. Any exception inside the try, from the server
        /// call or the conversions, ends in the same no-data warning as a null webConfigData.
        /// </summary>
        private void DefaultDips()
        {
            DefaultDIPScreen.IsSelected = true;
            // The car label always shows the not-found text here, and the radio label shows the
            // radio picked in manual mode.
            DefaultDIPLabelCar.Content = (string)Application.Current.Resources["txt_NotFound"];
            DefaultDIPLabelRadio.Content = manualModeRadio;
            if (isDordevia)
                DIPSpartname.Visibility = Visibility.Visible;
            else
                DIPSpartname.Visibility = Visibility.Hidden;
            // The model number text is set even when the label is hidden, so it is ready if the
            // label is shown later.
            DIPSpartname.Content = (string)Application.Current.Resources["txt_ModelNumber"] + ": " + getProductLabel();
            try
            {
                // The branch below reads webConfigData and webRadioDIP after this call, so it has
                // to run first.
                getDefConfigValueFromServer();
                // Every switch is reset to the up image first, so down images left from an earlier
                // visit do not stay when the new value has fewer bits set.
                DefaultDIPButton1.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton2.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton3.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton4.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton5.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton6.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton7.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton8.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton9.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton10.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton11.Background = FillBackground("Resources/DIP/button-up.png");
                DefaultDIPButton12.Background = FillBackground("Resources/DIP/button-up.png");
                // SwiCpx is replaced with a new device object each time this screen is built.
                SwiCpx = new SwiProLib.SwiPro();
                if (webConfigData != null)
                {
                    WriteToLog("User selected " + year1 + make1 + model1 + mark1 + option1 + radiomake1);
                    // A value that does not fit in 0 to 255 makes Convert.ToByte throw, and the
                    // catch below turns that into the no-data warning.
                    int radioDipValue = Convert.ToInt32(webRadioDIP);
                    radioDIP = Convert.ToByte(radioDipValue);
                    // Bits 1 to 8 are tested, but only bits 1 to 4 change an image: bit 1 maps to
                    // button 9 and bit 4 to button 12. For example, a value of 5 (binary 0101) has
                    // bits 1 and 3 set, so buttons 9 and 11 show down.
                    for (int bit = 1; bit < 9; bit++)
                    {
                        // Bit n is tested with the mask 1 << (n - 1), so bit 1 is the lowest bit.
                        bool isDown = (radioDipValue & (1 << (bit - 1))) != 0;
                        if (isDown && bit == 1)
                            DefaultDIPButton9.Background = (ImageBrush)Application.Current.Resources["dipdown"];
                        if (isDown && bit == 2)
                            DefaultDIPButton10.Background = (ImageBrush)Application.Current.Resources["dipdown"];
                        if (isDown && bit == 3)
                            DefaultDIPButton11.Background = (ImageBrush)Application.Current.Resources["dipdown"];
                        if (isDown && bit == 4)
                            DefaultDIPButton12.Background = (ImageBrush)Application.Current.Resources["dipdown"];
                    }
                    DefaultDIPScreen.IsSelected = true;
                    WriteToLog("Default DIP screen is selected.");
                }
                else
                {
                    // With no web data the radio bits are not applied, and all twelve switches
                    // stay shown up.
                    CustomMsg1.Show1((string)Application.Current.Resources["Warning_NoDataWebsite"], (string)Application.Current.Resources["txt_OK"], this);
                }
            }
            catch (Exception)
            {
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_NoDataWebsite"], (string)Application.Current.Resources["txt_OK"], this);
            }
        }

        private void DefaultDIPButtonBack_Click(object sender, RoutedEventArgs e)
        {
            ManualMode();
        }

        private void DefaultDIPButtonNext_Click(object sender, RoutedEventArgs e)
        {
            DefaultInstallation();
        }

        /// <summary>
        /// Switches to the default installation tab and loads the wiring page whose query is built
        /// from the product label, the manual-mode radio and the app language, appended in that
        /// order.
        /// </summary>
        private void DefaultInstallation()
        {
            DefaultInstallationScreen.IsSelected = true;
            DefInstallationWeb.Navigate(globalWebPage + "installationdefault&product=" + getProductLabel() + "&radio=" + manualModeRadio + "&language=" + AppLanguage);
        }

        private void btnDefInstallButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            WriteToLog("Default Wiring Diagrams screen Print button is pressed.");
            showPrintDialog(false, false, true);
        }

        private void DefInstallScreenBack_click(object sender, RoutedEventArgs e)
        {
            // Going back rebuilds the DIP screen from scratch, including a new server request.
            DefaultDips();
        }

        private void DefInstallScreenNext_click(object sender, RoutedEventArgs e)
        {
            DefaultButtonListShow();
        }

        private void DefaultButtonListButtonBack_click(object sender, RoutedEventArgs e)
        {
            DefaultInstallation();
        }

        private void DefaultButtonListButtonNext_click(object sender, RoutedEventArgs e)
        {
            // The completion screen is reached from more than one flow; finalflag records that
            // this one came from the default button list and is set before the tab changes.
            finalflag = "DefaultButtonList";
            CompletedProgramming.IsSelected = true;
        }

        private void SuccessfulProgButtonBack_Click(object sender, RoutedEventArgs e)
        {
            ShowCreateConfigure();
        }

        /// <summary>
        /// A car DIP of "0" goes on to learning, which sendConfigProgramming prepared.
        /// Non-Dordevia devices and Dordevia devices on the universal route go to the mapping tab.
        /// Other Dordevia devices open the button-mapping view directly.
        /// </summary>
        private void SuccessfulProgButtonNext_Click(object sender, RoutedEventArgs e)
        {
            if (webCarDIP == "0")
            {
                LearnSW.IsSelected = true;
            }
            else if (!isDordevia)
            {
                CustomizeButtonsMapping.IsSelected = true;
            }
            else if (!universalRoute)
            {
                // The handler is called directly with this click's sender and arguments instead of
                // selecting a tab.
                buttonmappingshow_click(sender, e);
            }
            else
            {
                CustomizeButtonsMapping.IsSelected = true;
            }
        }

        /// <summary>
        /// Highlights the Configure menu, shows three sub-buttons with the configure captions and
        /// greys any whose caption is in grayButtons, then fills the shared menu panel.
        /// </summary>
        private void menu_Configbtn_Click(object sender, RoutedEventArgs e)
        {
            WriteToLog("Configure button is pressed.");
            BrushConverter brushConverter = new BrushConverter();
            // All menu icons and sub-buttons are reset to the theme colours first, so only the
            // clicked menu stays highlighted.
            InitailButton1to4Color(themeColor);
            InitialButton11to16Color(themeColor);
            changeMenuTextColor();
            menu_Configbtn.Background = FillBackground("Resources\\" + themeColor + "\\config-icon-hover.png");
            lblConfig.Foreground = (Brush)brushConverter.ConvertFrom("#0076b2");
            button11.Content = " " + (string)Application.Current.Resources["btn_Config_CreateVehicleConfig"];
            button12.Content = " " + (string)Application.Current.Resources["btn_Config_LoadSavedConfig"];
            button13.Content = " " + (string)Application.Current.Resources["btn_Config_ManualMode"];
            // With no product label, Manual Mode is added to grayButtons once; the Contains check
            // keeps out duplicates. This handler never removes it again.
            if (getProductLabel() == (string)Application.Current.Resources["txt_None"] && !grayButtons.Contains((string)Application.Current.Resources["btn_Config_ManualMode"]))
                grayButtons.Add((string)Application.Current.Resources["btn_Config_ManualMode"]);
            // grayButtons holds localized caption strings, so each check looks up the same
            // resource text that is written into the caption.
            if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_CreateVehicleConfig"]))
            {
                button11.IsEnabled = false;
                button11.Opacity = 0.5;
            }
            else
            {
                button11.IsEnabled = true;
                button11.Opacity = 1d;
            }
            if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_LoadSavedConfig"]))
            {
                button12.IsEnabled = false;
                button12.Opacity = 0.5;
            }
            else
            {
                button12.IsEnabled = true;
                button12.Opacity = 1d;
            }
            if (grayButtons.Contains((string)Application.Current.Resources["btn_Config_ManualMode"]))
            {
                button13.IsEnabled = false;
                button13.Opacity = 0.5;
            }
            else
            {
                button13.IsEnabled = true;
                button13.Opacity = 1d;
            }
            button11.Visibility = Visibility.Visible;
            button12.Visibility = Visibility.Visible;
            button13.Visibility = Visibility.Visible;
            // Configure uses three sub-buttons, so button14 and button15 and the lower divider
            // bars are hidden.
            button14.Visibility = Visibility.Hidden;
            button15.Visibility = Visibility.Hidden;
            barRectangle3.Visibility = Visibility.Visible;
            barRectangle4.Visibility = Visibility.Visible;
            barRectangle5.Visibility = Visibility.Hidden;
            barRectangle6.Visibility = Visibility.Hidden;
            // The panel update runs only when the sender is a Button, because MainMenuClick needs
            // its Name.
            Button menuButton = sender as Button;
            if (menuButton != null)
                MainMenuClick(menuButton.Name);
        }

        /// <summary>
        /// Highlights the Firmware menu and shows the two firmware actions, greying either one
        /// listed in grayButtons.
        /// </summary>
        private void menu_Firmwarebtn_Click(object sender, RoutedEventArgs e)
        {
            WriteToLog("Firmware button is pressed.");
            BrushConverter brushConverter = new BrushConverter();
            InitailButton1to4Color(themeColor);
            InitialButton11to16Color(themeColor);
            changeMenuTextColor();
            lblFirmware.Foreground = (Brush)brushConverter.ConvertFrom("#0076b2");
            menu_Firmwarebtn.Background = FillBackground("Resources\\" + themeColor + "\\firmware-icon-hover.png");
            button11.Content = " " + (string)Application.Current.Resources["btn_Firmware_CheckForUpdate"];
            button12.Content = " " + (string)Application.Current.Resources["btn_Firmware_UpdateControlPro"];
            if (grayButtons.Contains((string)Application.Current.Resources["btn_Firmware_CheckForUpdate"]))
            {
                button11.IsEnabled = false;
                button11.Opacity = 0.5;
            }
            else
            {
                button11.IsEnabled = true;
                button11.Opacity = 1d;
            }
            if (grayButtons.Contains((string)Application.Current.Resources["btn_Firmware_UpdateControlPro"]))
            {
                button12.IsEnabled = false;
                button12.Opacity = 0.5;
            }
            else
            {
                button12.IsEnabled = true;
                button12.Opacity = 1d;
            }
            // Only button12 is made visible here, and buttons 13 to 15 and all four divider bars
            // are hidden.
            button12.Visibility = Visibility.Visible;
            button13.Visibility = Visibility.Hidden;
            button14.Visibility = Visibility.Hidden;
            button15.Visibility = Visibility.Hidden;
            barRectangle3.Visibility = Visibility.Hidden;
            barRectangle4.Visibility = Visibility.Hidden;
            barRectangle5.Visibility = Visibility.Hidden;
            barRectangle6.Visibility = Visibility.Hidden;
            Button menuButton = sender as Button;
            MainMenuClick(menuButton.Name);
        }

        /// <summary>
        /// Highlights the Support menu and shows four actions: ticket, videos, manuals and recovery
        /// mode, each greyed when listed in grayButtons.
        /// </summary>
        private void menu_Supportbtn_Click(object sender, RoutedEventArgs e)
        {
            WriteToLog("Support button is pressed.");
            BrushConverter brushConverter = new BrushConverter();
            InitailButton1to4Color(themeColor);
            InitialButton11to16Color(themeColor);
            changeMenuTextColor();
            menu_Supportbtn.Background = FillBackground("Resources\\" + themeColor + "\\tech-icon-hover.png");
            lblSupport.Foreground = (Brush)brushConverter.ConvertFrom("#0076b2");
            button11.Content = " " + (string)Application.Current.Resources["btn_Support_SubmitSupportTicket"];
            button12.Content = " " + (string)Application.Current.Resources["btn_Support_ProductVideos"];
            button13.Content = " " + (string)Application.Current.Resources["btn_Support_ProductUserManuals"];
            button14.Content = " " + (string)Application.Current.Resources["btn_Support_RecoveryMode"];
            if (grayButtons.Contains((string)Application.Current.Resources["btn_Support_SubmitSupportTicket"]))
            {
                button11.IsEnabled = false;
                button11.Opacity = 0.5;
            }
            else
            {
                button11.IsEnabled = true;
                button11.Opacity = 1d;
            }
            if (grayButtons.Contains((string)Application.Current.Resources["btn_Support_ProductVideos"]))
            {
                button12.IsEnabled = false;
                button12.Opacity = 0.5;
            }
            else
            {
                button12.IsEnabled = true;
                button12.Opacity = 1d;
            }
            if (grayButtons.Contains((string)Application.Current.Resources["btn_Support_ProductUserManuals"]))
            {
                button13.IsEnabled = false;
                button13.Opacity = 0.5;
            }
            else
            {
                button13.IsEnabled = true;
                button13.Opacity = 1d;
            }
            if (grayButtons.Contains((string)Application.Current.Resources["btn_Support_RecoveryMode"]))
            {
                button14.IsEnabled = false;
                button14.Opacity = 0.5;
            }
            else
            {
                button14.IsEnabled = true;
                button14.Opacity = 1d;
            }
            button11.Visibility = Visibility.Visible;
            button12.Visibility = Visibility.Visible;
            button13.Visibility = Visibility.Visible;
            button14.Visibility = Visibility.Visible;
            button15.Visibility = Visibility.Hidden;
            barRectangle3.Visibility = Visibility.Visible;
            barRectangle4.Visibility = Visibility.Visible;
            barRectangle5.Visibility = Visibility.Hidden;
            barRectangle6.Visibility = Visibility.Hidden;
            Button menuButton = sender as Button;
            MainMenuClick(menuButton.Name);
        }

        /// <summary>
        /// Highlights the Options menu and shows three actions; unlike the other menus, grayButtons
        /// is not consulted, so all three are always enabled.
        /// </summary>
        private void menu_Optionbtn_Click(object sender, RoutedEventArgs e)
        {
            WriteToLog("Option button is pressed.");
            BrushConverter brushConverter = new BrushConverter();
            InitailButton1to4Color(themeColor);
            InitialButton11to16Color(themeColor);
            changeMenuTextColor();
            // The button field is menu_Optionsbtn, and that Name is what MainMenuClick matches
            // below.
            menu_Optionsbtn.Background = FillBackground("Resources\\" + themeColor + "\\options-icon-hover.png");
            lblOption.Foreground = (Brush)brushConverter.ConvertFrom("#0076b2");
            button11.Content = " " + (string)Application.Current.Resources["btn_Options_About"];
            button12.Content = " " + (string)Application.Current.Resources["btn_Options_SetConfigFileLocation"];
            button13.Content = " " + (string)Application.Current.Resources["btn_Options_SetFirmwareFileLocation"];
            button11.IsEnabled = true;
            button12.IsEnabled = true;
            button13.IsEnabled = true;
            button11.Opacity = 1d;
            button12.Opacity = 1d;
            button13.Opacity = 1d;
            button13.Visibility = Visibility.Visible;
            button14.Visibility = Visibility.Hidden;
            button15.Visibility = Visibility.Hidden;
            barRectangle3.Visibility = Visibility.Visible;
            barRectangle4.Visibility = Visibility.Hidden;
            barRectangle5.Visibility = Visibility.Hidden;
            barRectangle6.Visibility = Visibility.Hidden;
            Button menuButton = sender as Button;
            MainMenuClick(menuButton.Name);
        }

        /// <summary>
        /// Fills the shared menu panel with a header, info text and image chosen from the clicked
        /// menu button's Name, then selects the panel's tab.
        /// </summary>
        private void MainMenuClick(string buttonName)
        {
            // A blank name, or one without menu_, leaves the panel unchanged.
            if (string.IsNullOrWhiteSpace(buttonName) || !buttonName.Contains("menu_"))
                return;
            string imageKey = "";
            string header = "";
            string infoKey = "";
            // A name that contains menu_ but matches none of the four cases leaves all three keys
            // empty, and the lookups below still run with them.
            switch (buttonName)
            {
                case "menu_Configbtn":
                    // The header joins the menu's title resource and the txt_Menu word with one
                    // space.
                    header = (string)Application.Current.Resources["configureMenuImage_text"] + " " + (string)Application.Current.Resources["txt_Menu"];
                    imageKey = "configMenuImage";
                    infoKey = "mainmenu_Configure_info";
                    break;
                case "menu_Firmwarebtn":
                    header = (string)Application.Current.Resources["firmwareMenuImage_text"] + " " + (string)Application.Current.Resources["txt_Menu"];
                    imageKey = "firmwareMenuImage";
                    infoKey = "mainmenu_Firmware_info";
                    break;
                case "menu_Supportbtn":
                    header = (string)Application.Current.Resources["suppportMenuImage_text"] + " " + (string)Application.Current.Resources["txt_Menu"];
                    imageKey = "suppportMenuImage";
                    infoKey = "mainmenu_Support_info";
                    break;
                case "menu_Optionsbtn":
                    header = (string)Application.Current.Resources["optionsMenuImage_text"] + " " + (string)Application.Current.Resources["txt_Menu"];
                    imageKey = "optionsMenuImage";
                    infoKey = "mainmenu_Options_info";
                    break;
            }
            MainMenuHolder.IsSelected = true;
            MainMenuHolderHeader.Content = header;
            MainMenuHolderButtonText.Text = (string)Application.Current.Resources[infoKey];
            // FindResource looks the image up through the window's resource chain rather than only
            // in the application resources.
            MainMenuHolderImage.Source = (ImageSource)FindResource(imageKey);
        }

        /// <summary>
        /// Each caption check compares against a space followed by the resource text, which matches
        /// the leading space the menu handlers add.
        /// </summary>
        private void button11_Click(object sender, RoutedEventArgs e)
        {
            if (button11.Content.ToString() == " " + (string)Application.Current.Resources["btn_Config_CreateVehicleConfig"])
            {
                // With no product label set, SetLabel(null) runs before the device is queried.
                if (getProductLabel() == (string)Application.Current.Resources["txt_None"])
                    SetLabel(null);
                // When a device is connected, its current DIP switches are read into vehDIP and
                // radioDIP by reference. Only a vehicle value of 255 lets the flow go on; any
                // other value shows the Message_AllDipsDown text and returns before the button is
                // highlighted. With no device, this check is skipped.
                if (SwiCpx.isConnected())
                {
                    SwiCpx.StartBackgroundWorkerThread();
                    SwiCpx.USB_getCurrentDipSwitches(ref vehDIP, ref radioDIP);
                    if (vehDIP == 255)
                    {
                        WriteToLog("Create config screen is selected. Pick Device.");
                    }
                    else
                    {
                        CustomMsg1.Show1((string)Application.Current.Resources["Message_AllDipsDown"], (string)Application.Current.Resources["txt_OK"], this);
                        return;
                    }
                }
                // Dordevia devices go straight to the create-configure screen, and others first
                // pick a device.
                if (isDordevia)
                    ShowCreateConfigure();
                else
                    ShowPickDevice();
            }
            // The highlight is applied after the create-config branch, so its early return leaves
            // the button unhighlighted.
            InitialButton11to16Color(themeColor);
            button11.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");
            // The caption checks run one after another, each against a different menu's resource
            // text.
            if (button11.Content.ToString() == " " + (string)Application.Current.Resources["btn_Firmware_CheckForUpdate"])
            {
                WriteToLog("Check For Update screen is selected.");
                CheckForUpdate.IsSelected = true;
                checkForUpdate(false, false);
            }
            if (button11.Content.ToString() == " " + (string)Application.Current.Resources["btn_Support_SubmitSupportTicket"])
            {
                WriteToLog("Submit Support Ticket screen is selected.");
                // The support page is probed first, and the ticket screen opens only when it
                // answers.
                if (CheckForInternetConnection(globalWebPage + "support"))
                    showSupport_Click(sender, e);
                else
                    CustomMsg1.Show1((string)Application.Current.Resources["Error_InternetNA"], (string)Application.Current.Resources["txt_OK"], this);
            }
            if (button11.Content.ToString() == " " + (string)Application.Current.Resources["btn_Options_About"])
            {
                ShowAbout();
            }
        }

        /// <summary>
        /// Fills the About screen with the device name, version and two bootloader versions when a
        /// device is connected, or blanks otherwise. Dordevia devices also get a language picker
        /// set to the saved language. Exceptions are written only to the console, and in that case
        /// the About tab is not selected.
        /// </summary>
        public void ShowAbout()
        {
            try
            {
                string productName = null;
                string productVersion = null;
                string[] bootloaderVersions = null;
                if (SwiCpx.isConnected())
                {
                    // StartBackgroundWorkerThread is called again before each device query.
                    SwiCpx.StartBackgroundWorkerThread();
                    productName = SwiCpx.getProductName();
                    SwiCpx.StartBackgroundWorkerThread();
                    productVersion = SwiCpx.getProductVersion();
                    SwiCpx.StartBackgroundWorkerThread();
                    bootloaderVersions = SwiCpx.getBootloaderVersions();
                }
                AboutLabel1.Content = " " + productName;
                AboutLabel2.Content = " " + productVersion;
                // The first two entries become the two bootloader lines. An array shorter than two
                // throws into the catch below, so the About tab is not selected.
                if (bootloaderVersions != null)
                {
                    AboutLabel3.Content = " " + bootloaderVersions[0];
                    AboutLabel4.Content = " " + bootloaderVersions[1];
                }
                else
                {
                    AboutLabel3.Content = " ";
                    AboutLabel4.Content = " ";
                }
                if (isDordevia)
                {
                    about_language_rectangle.Visibility = Visibility.Visible;
                    about_language_colon.Visibility = Visibility.Visible;
                    about_language.Visibility = Visibility.Visible;
                    cb_aboutLanguage.Visibility = Visibility.Visible;
                    cb_aboutLanguage.Items.Clear();
                    // The first item is the Select prompt with an empty value; the others carry
                    // culture codes, which are matched against Settings.Default.language.
                    cb_aboutLanguage.Items.Add(new ComboboxItem { Text = (string)Application.Current.Resources["language_Select"], Value = "" });
                    cb_aboutLanguage.Items.Add(new ComboboxItem { Text = (string)Application.Current.Resources["language_English"], Value = "en-US" });
                    cb_aboutLanguage.Items.Add(new ComboboxItem { Text = (string)Application.Current.Resources["language_French"], Value = "fr" });
                    cb_aboutLanguage.Items.Add(new ComboboxItem { Text = (string)Application.Current.Resources["language_German"], Value = "de" });
                    cb_aboutLanguage.Items.Add(new ComboboxItem { Text = (string)Application.Current.Resources["language_Spanish"], Value = "es" });
                    cb_aboutLanguage.Items.Add(new ComboboxItem { Text = (string)Application.Current.Resources["language_Italian"], Value = "it" });
                    // Finds the saved language among the item values. For example, a saved "de"
                    // gives index 3, and an unknown or empty value gives index -1 or 0, which both
                    // end at the prompt.
                    int languageIndex = cb_aboutLanguage.Items.Cast<ComboboxItem>()
                        .Select(item => (string)item.Value)
                        .ToList()
                        .IndexOf(Settings.Default.language);
                    if (languageIndex < 0)
                        languageIndex = 0;
                    // Setting SelectedIndex raises SelectionChanged, which, for a language of the
                    // list, saves it and reloads the resources while the About screen opens.
                    cb_aboutLanguage.SelectedIndex = languageIndex;
                }
                else
                {
                    about_language_rectangle.Visibility = Visibility.Collapsed;
                    about_language_colon.Visibility = Visibility.Collapsed;
                    about_language.Visibility = Visibility.Collapsed;
                    cb_aboutLanguage.Visibility = Visibility.Collapsed;
                }
                // The software name is fixed text, and the release number comes from buildNumber.
                AboutLabelsoftwareVer.Content = " ControlPRO";
                AboutLabelReleaseNumber.Content = buildNumber;
                AboutScreen.IsSelected = true;
                WriteToLog("About Screen is Selected.\n" + AboutLabel1.Content.ToString() + "\n" + AboutLabel2.Content.ToString() + "\n" + AboutLabel3.Content.ToString() + "\n" + AboutLabel4.Content.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void cb_aboutLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is empty while it is being rebuilt in ShowAbout, so nothing is saved then,
            // and the Select prompt, whose value is empty, saves nothing either.
            if (cb_aboutLanguage.Items.Count == 0 || ((ComboboxItem)cb_aboutLanguage.SelectedValue).Value.ToString() == "")
                return;
            // The chosen culture code is saved before ChangeResourceFile, so the saved value and
            // the loaded resources stay in step.
            Settings.Default.language = ((ComboboxItem)cb_aboutLanguage.SelectedValue).Value.ToString();
            Settings.Default.Save();
            ChangeResourceFile();
            // The click handlers compare captions with freshly read resource strings, so the
            // Options captions are rewritten in the new language; captions left in the old
            // language would match no action.
            button11.Content = " " + (string)Application.Current.Resources["btn_Options_About"];
            button12.Content = " " + (string)Application.Current.Resources["btn_Options_SetConfigFileLocation"];
            button13.Content = " " + (string)Application.Current.Resources["btn_Options_SetFirmwareFileLocation"];
        }

        /// <summary>
        /// Runs after every navigation of the support browser. It hides the spinner, and only for a
        /// submitticket.php page does it send the form query with the tail of the local log to
        /// savesupportticket.php, show the result, and send the browser back to the support page.
        /// </summary>
        private void SupportTicketWeb_Navigated(object sender, NavigationEventArgs e)
        {
            ellipse1.Visibility = Visibility.Collapsed;
            SupportTicketWeb.Visibility = Visibility.Visible;
            string currentUrl = SupportTicketWeb.Source.ToString();
            if (currentUrl == globalWebPage + "support")
                return;
            if (!currentUrl.Contains("submitticket.php?"))
                return;

            // The ticket query is the text between the question mark and the character before the
            // last x=. For example, submitticket.php?a=1&x=3 gives a=1, with the & before x=
            // dropped.
            int queryStart = currentUrl.IndexOf("?");
            int markerIndex = currentUrl.LastIndexOf("x=");
            string ticketQuery = currentUrl.Substring(queryStart + 1, markerIndex - queryStart - 2);
            string logPath = Directory.GetCurrentDirectory() + "\\log.txt";
            // A missing log file is created empty, so the read below always has a file.
            if (!File.Exists(logPath))
                File.Create(logPath).Close();
            string logText = null;
            if (File.Exists(logPath))
                logText = File.ReadAllText(logPath);
            // Single and double quotes are removed from the log text before it is sent.
            logText = logText.Replace("'", "").Replace("\"", "");
            int logLength = logText.Length;

            // On a lost connection, the spinner is shown, the handler waits one second, and the
            // browser goes back to the support page. That navigation returns early at the URL
            // check above.
            if (!CheckForInternetConnection(globalWebPage + "support"))
            {
                CustomMsg1.Show1((string)Application.Current.Resources["Error_InternetNA"], (string)Application.Current.Resources["txt_OK"], this);
                ellipse1.Visibility = Visibility.Visible;
                Thread.Sleep(1000);
                SupportTicketWeb.Navigate(globalWebPage + "support");
                return;
            }

            // Only the last 4000 characters are sent. For example, a 5000-character log keeps
            // characters 1000 to 4999.
            if (logLength >= 4000)
                logText = logText.Substring(logLength - 4000);
            // The log text and product label are URL-encoded, while the ticket query is appended
            // as it came from the browser URL.
            string requestUrl = globalWebPagedir + "savesupportticket.php?" + ticketQuery
                + "&filLogFile1=" + HttpUtility.UrlEncode(logText)
                + "&product=" + HttpUtility.UrlEncode(getProductLabel())
                + "&client=pc&language=" + AppLanguage;

            string response;
            try
            {
                using (WebClient client = new WebClient())
                {
                    // This is a synchronous request. Only the exact reply "Success" counts as
                    // success, and any other body or a failed request shows the failure message.
                    response = client.DownloadString(requestUrl);
                }
            }
            catch (WebException)
            {
                response = null;
            }
            // The browser is hidden whatever the reply, and a message box reports the result.
            SupportTicketWeb.Visibility = Visibility.Collapsed;
            if (response == "Success")
            {
                // On success the log file is emptied, and the sent text is written back through
                // WriteToLog, so the log keeps only what was sent.
                File.WriteAllText(logPath, string.Empty);
                WriteToLog(logText);
                // The spinner and one-second wait follow only when Show1 returns true.
                bool confirmed = CustomMsg1.Show1((string)Application.Current.Resources["Success_ticketsubmitted"], (string)Application.Current.Resources["txt_OK"], this);
                if (confirmed)
                {
                    ellipse1.Visibility = Visibility.Visible;
                    Thread.Sleep(1000);
                }
            }
            else
            {
                CustomMsg1.Show1((string)Application.Current.Resources["Error_ticketfail"], (string)Application.Current.Resources["txt_OK"], this);
                ellipse1.Visibility = Visibility.Visible;
                Thread.Sleep(1000);
            }
            // The source is read again, and a browser still on the submit page is sent back to the
            // support page.
            currentUrl = SupportTicketWeb.Source.ToString();
            if (currentUrl.Contains("submitticket.php?"))
                SupportTicketWeb.Navigate(globalWebPage + "support");
        }

        /// <summary>
        /// Highlights button12, then runs the action whose caption it shows: product videos, load
        /// saved config, update firmware or set config file location.
        /// </summary>
        private void button12_Click(object sender, RoutedEventArgs e)
        {
            InitialButton11to16Color(themeColor);
            button12.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");
            if (button12.Content.ToString() == " " + (string)Application.Current.Resources["btn_Support_ProductVideos"])
            {
                WriteToLog("Product Videos Screen is Selected.");
                if (CheckForInternetConnection(globalWebPage + "support"))
                {
                    // The videos tab shows a spinner and keeps the browser hidden until the page
                    // loads.
                    ProductVideos.IsSelected = true;
                    ellipse4.Visibility = Visibility.Visible;
                    videoWeb.Visibility = Visibility.Collapsed;
                    videoWeb.Navigate(globalWebPage + "videos&language=" + AppLanguage);
                    // Attached once: the removal undoes the attachment of an earlier click.
                    videoWeb.Navigated -= videoWeb_Navigated;
                    videoWeb.Navigated += videoWeb_Navigated;
                }
                else
                {
                    CustomMsg1.Show1((string)Application.Current.Resources["Error_InternetNA"], (string)Application.Current.Resources["txt_OK"], this);
                }
            }
            if (button12.Content.ToString() == " " + (string)Application.Current.Resources["btn_Config_LoadSavedConfig"])
            {
                WriteToLog("Load Saved Config screen is selected.");
                LoadSavedConfig();
            }
            if (button12.Content.ToString() == " " + (string)Application.Current.Resources["btn_Firmware_UpdateControlPro"])
            {
                WriteToLog("Update ControlPro screen is selected.");
                // The main window is disabled while updateFirmware runs and enabled again
                // afterwards. Holding either Ctrl key during the click passes true as the last
                // argument.
                mainWindow.IsEnabled = false;
                bool ctrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                updateFirmware(0, null, ctrlPressed);
                mainWindow.IsEnabled = true;
                Cursor = Cursors.Arrow;
            }
            // Asks for a folder, starting in the Firmware folder under the current directory. On
            // OK, it writes the chosen path as one line to Resources\configpath.txt, replacing any
            // earlier content, and confirms with a message.
            if (button12.Content.ToString() == " " + (string)Application.Current.Resources["btn_Options_SetConfigFileLocation"])
            {
                WriteToLog("Set Configure File Location screen is selected.");
                string currentDirectory = Directory.GetCurrentDirectory();
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderDialog.SelectedPath = Directory.GetCurrentDirectory() + "\\Firmware";
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string selectedPath = folderDialog.SelectedPath;
                    using (StreamWriter writer = new StreamWriter(currentDirectory + "\\Resources\\configpath.txt"))
                    {
                        writer.WriteLine(selectedPath);
                        writer.Close();
                        CustomMsg1.Show1((string)Application.Current.Resources["Message_DefaultConfigSet"], (string)Application.Current.Resources["txt_OK"], this);
                    }
                }
            }
        }
    }
}
