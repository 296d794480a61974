using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ControlPro
{
    public partial class MainWindow : Window
    {
        private void LoadConfigTable(string dipCar, string dipRadio, byte[] remap1, byte[] remap2)
        {
            WebClient webClient;
            string json;

            JavaScriptSerializer jsonRadioSerializer;
            string[] fullRadioFuncs;
            ArrayList fullRadioFuncList;

            string json2;

            JavaScriptSerializer jsonMappingSerializer;
            string[] cardFuncs;
            string[] radioFuncs;
            Dictionary<string, dynamic> mappingDictionary;

            // Both URLs are checked before either download, so a missing connection returns before
            // any selection is changed.
            if (!CheckForInternetConnection(globalWebPage + "radiofunctions&radiodipset=" + dipRadio + "&language=" + AppLanguage))
                return;
            if (!CheckForInternetConnection(globalWebPage + "mappingtable&cardipset=" + dipCar + "&radiodipset=" + dipRadio + "&radio=" + radiomake2 + "&language=" + AppLanguage))
                return;

            // Now need to download the radio functions from the DIP so we know the order the web functions should be in
            webClient = new WebClient();
            // DownloadString throws on network or HTTP errors, and nothing in this method catches
            // it. When called from LoadSavedConfig, the exception reaches that method's catch.
            json = webClient.DownloadString(globalWebPage + "radiofunctions&radiodipset=" + dipRadio + "&language=" + AppLanguage);
            webClient.Dispose();

            jsonRadioSerializer = new JavaScriptSerializer();
            var scriptRadioSerializer = jsonRadioSerializer.Deserialize<Dictionary<string, dynamic>>(json);

            // This has the functions for the radio that this DIP corresponds to (from the DIP itself, and it doesn't get remapped)
            fullRadioFuncList = scriptRadioSerializer["radio functions"];


            WebClient webClient3;
            string webURL;
            webClient3 = new WebClient();
            webURL = globalWebPage + "mappingtable&cardipset=" + dipCar + "&radiodipset=" + dipRadio + "&radio=" + radiomake2 + "&language=" + AppLanguage;
            json2 = webClient3.DownloadString(webURL);
            string fullURL = (globalWebPage + "mappingtable&cardipset=" + dipCar + "&radiodipset=" + dipRadio + "&radio=" + radiomake2 + "&language=" + AppLanguage);
            Console.WriteLine(fullURL);
            webClient3.Dispose();

            jsonMappingSerializer = new JavaScriptSerializer();
            mappingDictionary = jsonMappingSerializer.Deserialize<Dictionary<string, dynamic>>(json2);
            // A response without a "mapping" key, or without "car" or "radio" under it, throws
            // KeyNotFoundException here.
            ArrayList cardFuncList = mappingDictionary["mapping"]["car"];
            ArrayList radioFuncList = mappingDictionary["mapping"]["radio"];
            // ArrayList.ToArray(typeof(string)) throws InvalidCastException when an element is not
            // a string, for example a number in the JSON. When called from LoadSavedConfig, that
            // ends in its failed-load message.
            cardFuncs = (string[])cardFuncList.ToArray(typeof(string));
            radioFuncs = (string[])radioFuncList.ToArray(typeof(string));
            fullRadioFuncs = (string[])fullRadioFuncList.ToArray(typeof(string));



            // A first byte of 0xFF or 0x00 in either table means the tables hold no saved mapping,
            // so the mapping is taken from the web service instead. Any other first byte means the
            // tables came from a saved file, and they are applied as they are. Byte 0 is only this
            // marker, which is why every loop below starts at 1.
            if (remap1[0] != 0xFF && remap2[0] != 0xFF && remap1[0] != 0x00 && remap2[0] != 0x00)
            {
                // it's a swc file, so don't remap!

                for (int i = 1; i < 16; i++)
                {
                    // Entries 1 to 15 are 1-based positions in the DIP's full radio function list,
                    // so a value of 3 looks up fullRadioFuncs[2]. Values 0, 16 to 143 and 160 to
                    // 255 match neither branch and leave that row untouched.
                    if (remap1[i] < 16 && remap1[i] > 0)
                    {
                        // We only want to test the car button (or the radio button [i] remapped by the DIP) if it's not 0 (which it MIGHT be from the web; that's
                        // how they signify "empty button". We don't need to put anything at the car button since it's the button position we're remapping in the 1st
                        // place! But we might if the DIP remaps something there!
                        int index = 0;
                        // only if we know about the func from the web's dip!
                        if (radioFuncs.Contains(fullRadioFuncs[remap1[i] - 1]))
                        {
                            // cardFuncs and radioFuncs are parallel lists from the same mapping
                            // table, so the position found here picks the car function at the same
                            // position. cardFuncs must be at least as long as radioFuncs, and only
                            // the first match is used if a name appears twice.
                            index = Array.FindIndex(radioFuncs, x => x == fullRadioFuncs[remap1[i] - 1]);

                            string carbtntext = cardFuncs[index];
                            // Only action values 0x00 and 0x01 set a selection, and any other
                            // value leaves the row as it is. The box returned for that action gets
                            // index i, the button position being filled.
                            string radiobtntext = CheckBtnText(carbtntext, configure5Button2, configure5Button3, configure5Button4, configure5Button5, configure5Button6, configure5Button7, configure5Button8, configure5Button9, configure5Button10, configure5Button11, configure5Button12, configure5Button13, configure5Button14, configure5Button15, configure5Button16, configure5Button17);

                            // Sub in for 0xFF and 0x00
                            if (remap2[i] == 0x00 || remap2[i] == 0x01)
                                MappingFunc2(radiobtntext, remap2[i]).SelectedIndex = i;
                        }
                    }
                    else if (remap1[i] >= 16 * 9 && remap1[i] <= 16 * 9 + 15)
                    // same as above, but don't subtract 144 from the index - these are the special functions.
                    {
                        // Entries 144 to 159 are matched by their decimal text rather than by
                        // position, so a value of 150 must appear in the mapping table as "150".
                        int index = 0;
                        // only if we know about the func from the web's dip!
                        if (radioFuncs.Contains(remap1[i].ToString()))
                        {
                            index = Array.FindIndex(radioFuncs, x => x == remap1[i].ToString());

                            string carbtntext = cardFuncs[index];
                            string radiobtntext = CheckBtnText(carbtntext, configure5Button2, configure5Button3, configure5Button4, configure5Button5, configure5Button6, configure5Button7, configure5Button8, configure5Button9, configure5Button10, configure5Button11, configure5Button12, configure5Button13, configure5Button14, configure5Button15, configure5Button16, configure5Button17);

                            // Sub in for 0xFF and 0x00
                            if (remap2[i] == 0x00 || remap2[i] == 0x01)
                                MappingFunc2(radiobtntext, remap2[i]).SelectedIndex = i;

                        }
                    }
                }
            }
            else
            {
                // Both tables are 16 bytes so positions 1 to 15 can be indexed. They are passed by
                // ref, so RemappingFromWeb may fill or replace them.
                byte[] webTable1 = new byte[16];
                byte[] webTable2 = new byte[16];
                RemappingFromWeb(dipCar, dipRadio, ref webTable1, ref webTable2);
                // webtable1 has card buttons
                // webtable2 has action values (0xFF, 0x01 or 0x00). It goes as card button, so comboBoxtable2[1] should be sub'd into the comboboxes for row 1 in place of
                // 255, 134 or 158. The index should be the card button indicated in webtable1. And webtable1[0] is empty since we're skipping over it.

                for (int i = 1; i < 16; i++)
                {
                    // This branch looks up only positions 1 to 15, and the 144 to 159 range used
                    // for saved files is not handled here.
                    if (webTable1[i] < 16 && webTable1[i] > 0)
                    {
                        // We only want to test the car button (or the radio button [i] remapped by the DIP) if it's not 0 (which it MIGHT be from the web; that's
                        // how they signify "empty button". We don't need to put anything at the car button since it's the button position we're remapping in the 1st
                        // place! But we might if the DIP remaps something there!
                        int index = 0;
                        // only if we know about the func from the web's dip!
                        if (radioFuncs.Contains(fullRadioFuncs[webTable1[i] - 1]))
                        {
                            index = Array.FindIndex(radioFuncs, x => x == fullRadioFuncs[webTable1[i] - 1]);

                            string carbtntext = cardFuncs[index];
                            string radiobtntext = CheckBtnText(carbtntext, configure5Button2, configure5Button3, configure5Button4, configure5Button5, configure5Button6, configure5Button7, configure5Button8, configure5Button9, configure5Button10, configure5Button11, configure5Button12, configure5Button13, configure5Button14, configure5Button15, configure5Button16, configure5Button17);

                            // Sub in for 0xFF and 0x00
                            if (webTable2[i] == 0x00 || webTable2[i] == 0x01)
                                MappingFunc2(radiobtntext, webTable2[i]).SelectedIndex = i;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Lets the user pick a .cp5 or .cp2 file, asks for confirmation, checks the 36-byte format
        /// and fills the mapping screen from it. Only .cp2 is offered when isAutoleads is set.
        /// </summary>
        private void LoadSavedConfig()
        {
            string emulatorPath = getConfigDirectory();

            OpenFileDialog OpenFiledialog = new OpenFileDialog();

            if (isAutoleads)
                OpenFiledialog.Filter = "ControlPro doc(.cp2)|*cp2";
            else
                OpenFiledialog.Filter = "ControlPro doc(.cp5)|*cp5|ControlPro doc(.cp2)|*cp2";

            // With no config directory the dialog opens in Firmware\Configs under the current
            // directory. Otherwise that directory is created first, so the dialog starts in an
            // existing folder.
            if (emulatorPath == null)
                OpenFiledialog.InitialDirectory = Directory.GetCurrentDirectory() + "\\Firmware\\Configs";
            else
            {
                if (!Directory.Exists(emulatorPath))
                    Directory.CreateDirectory(emulatorPath);
                OpenFiledialog.InitialDirectory = emulatorPath;
            }
            Nullable<bool> result = OpenFiledialog.ShowDialog();

            if (result == true)
            {
                int count = File.ReadLines(OpenFiledialog.FileName).Count();

                String fullPath = OpenFiledialog.FileName;
                int last_index_path = fullPath.LastIndexOf("\\");
                String fileName = fullPath.Substring(last_index_path + 1);
                bool dialogResult = CustomMsg1.Show((string)System.Windows.Application.Current.Resources["txt_AreYouSureYouWantToLoad"] + fileName + " ?", (string)System.Windows.Application.Current.Resources["txt_No"], (string)System.Windows.Application.Current.Resources["txt_Yes"], this);
                if (dialogResult)
                {
                    // The whole file is read here only to check its length, and the BinaryReader
                    // below reads the same file again from the start.
                    byte[] content = File.ReadAllBytes(fullPath);

                    using (BinaryReader b = new BinaryReader(File.OpenRead(fullPath)))
                    {
                        try
                        {
                            // A file shorter than 2 bytes gives a shorter array, so reading
                            // fileHeader[1] throws and the catch reports a failed load.
                            byte[] fileHeader = b.ReadBytes(2);
                            byte fileHeaderByte1 = fileHeader[0];
                            byte fileHeaderByte2 = fileHeader[1];

                            // valid file sizes are:  4 + 16 + 16 = 36, with the 2 header bytes 0x3C and 0xE9 first.

                            // Read the saved config file
                            if (content.Length == 36 && (fileHeader[0] == 0x3C && fileHeader[1] == 0xE9))
                            {
                                {
                                    // Read the dip bytes out
                                    // The car config byte in the file is useless since you can't save rows 1 and 2.
                                    byte carDIP = b.ReadByte(); // Pos 1
                                    byte radDIP = b.ReadByte(); // Pos 2

                                    // Read 16 bytes
                                    byte[] remap1 = b.ReadBytes(16);
                                    // read another 16 bytes
                                    byte[] remap2 = b.ReadBytes(16);


                                    // Now set the combo boxes - but change these to the web DIPs now, since we don't need to use the config ones for the lines anymore,
                                    // and all the function name >> button remapping code needs to check what the web DIP says to output the correct remapping.

                                    webCarDIP = carDIP.ToString();
                                    // Each DIP byte becomes its decimal text for the web requests,
                                    // so byte 12 becomes "12".
                                    webRadioDIP = radDIP.ToString();

                                    MappingAddAllButtonsAndFunctions(webCarDIP, webRadioDIP);
                                    LoadConfigTable(webCarDIP, webRadioDIP, remap1, remap2);

                                    CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["txt_LoadSavedConfigFileSuccessfully"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                                }
                            }
                            else
                            {
                                CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["txt_FileFormatIsWrong"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception from parsing the file or from the web requests in
                            // LoadConfigTable ends up here.
                            CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["txt_FailToLoadConfigFile"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                            System.Console.WriteLine(e);
                        }
                        finally
                        {
                            b.Close();
                        }
                    }

                    // These steps run whether the file loaded, was rejected or failed, so the
                    // mapping tab is shown in every case. webRadioDIP keeps its earlier value when
                    // the file was not read.
                    InitailButton1to4Color(themeColor);
                    InitialButton11to16Color(themeColor);

                    menu_Configbtn.Background = FillBackground("Resources\\" + themeColor + "\\config-icon-hover.png");
                    button13.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");
                    ShowMappingHeadersfrmLoad(webRadioDIP, fileName);
                    SWMapping.IsSelected = true;
                    this.Cursor = Cursors.Arrow;
                    //Reset elements to original state
                    button14.IsEnabled = false;
                    button14.Opacity = .5;
                }
                else
                {
                    CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["txt_LoadConfigCancelled"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                }
            }
        }

        /// <summary>
        /// Shows the default button tab and lists the radio functions for radioDIP from the web
        /// service.
        /// </summary>
        private void DefaultButtonListShow()
        {
            DefaultButtonList.IsSelected = true; //make DefaultButtonList tab active
            rtbdefButtonList.Document = Strings.getButtonPage(); //gets content
            lblDefaultButtonList.Content = manualModeRadio; //lblDefaultButtonList, lb_DefaultButtonList Changed to "Manual Mode"
                                                            // For "Manual Mode" "radio" label in SW DIP "None" | in CP mode a specific label will show

            string json = null;
            string product = getProductLabel();
            WebClient webClient;
            // Dropdown changed - we just need to do a request to the server for the radio functions
            // radioDIP will equal 1-14ish if they've used the dropdown, otherwise it will be 0 (if they've used the DIP-reading button), or 15

            // CP2 MUst set the Radio DIP to the web DIP, since the CP2 DIP set during this step is still the remapped (271 etc) one which is wrong:
            if (!SwiCpx.isConnected() && (radioDIP == 0 || radioDIP == 15))
            {
                if (CheckForInternetConnection(globalWebPage + "dipset&year=" + year2 + "&make=" + make2 + "&model=" + model2 + "&radio=" + radiomake2 + "&option=" + option2))
                {
                    webClient = new WebClient();
                    string webURL = globalWebPage + "dipset&year=" + year2 + "&make=" + make2 +
                      "&model=" + model2 + "&radio=" + radiomake2 + "&option=" + option2 + "&product=" + getProductLabel() + "&language=" + AppLanguage + "&radioreplacement=" + radioReplacementPart +
                      "&client=pc&appversion=" + buildNumber;
                    json = webClient.DownloadString(webURL);
                    webClient.Dispose();

                    var jsonMapping = new System.Web.Script.Serialization.JavaScriptSerializer();
                    Dictionary<string, dynamic> scriptRadioButton = jsonMapping.Deserialize<Dictionary<string, dynamic>>(json);

                    // The server sends the DIP as text. Convert.ToByte throws FormatException for
                    // non-numeric text and OverflowException above 255, and neither is caught
                    // here.
                    string radioDIPtemp = scriptRadioButton["radio dipset"];
                    radioDIP = Convert.ToByte(radioDIPtemp);
                    webClient.Dispose();
                }
                else
                {
                    CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Warning_ServerNotAvailable"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                    return;
                }
            }

            // The reachability check runs before radioDIP > 0 is tested, so a radioDIP of 0 falls
            // to the else branch and shows the server warning.
            if (CheckForInternetConnection(globalWebPage + "radiofunctions&radiodipset=" + radioDIP) && radioDIP > 0)
            {
                WebClient webClient2 = new WebClient();
                string webURL = globalWebPage + "radiofunctions&radiodipset=" + radioDIP + "&language=" + AppLanguage;
                json = webClient2.DownloadString(webURL);

                webClient2.Dispose();
                // The next button is enabled as soon as the download succeeds, before the response
                // is parsed.
                button11.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line.png");
                button11.IsEnabled = true; //enable next button
                button11.Opacity = 1;

                if (json != null)
                {
                    var jsonMapping = new System.Web.Script.Serialization.JavaScriptSerializer();
                    Dictionary<string, dynamic> scriptRadioButton = jsonMapping.Deserialize<Dictionary<string, dynamic>>(json);
                    webRadioFunctions = scriptRadioButton["radio functions"];
                    lblDefaultButtonList.Content = scriptRadioButton["radio"];
                    lb_DefaultButtonList.ItemsSource = webRadioFunctions;
                }
            }
            else
                CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Warning_ServerNotAvailable"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
        }


        /// <summary>
        /// Switches to the learning tab, reads the DIP switches from the device and labels the
        /// learn buttons with the radio functions from the web service.
        /// </summary>
        private void LearnScreenTrigger()
        {
            var bc = new BrushConverter();

            Button1Press();
            InitailButton1to4Color(themeColor);
            InitialButton11to16Color(themeColor);
            changeMenuTextColor();
            menu_Configbtn.Background = FillBackground("Resources\\" + themeColor + "\\config-icon-hover.png");
            lblConfig.Foreground = (Brush)bc.ConvertFrom("#0076b2");
            button11.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line.png");
            button14.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");

            SWLearnButton1.Background = FillBackground(@"Resources/SWcLearning/lear-bt-bg.png");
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
            SWLearnButtonStart.Background = FillBackground(@"Resources\" + themeColor + "\\start_btn.png");

            // These checks stop repeated visits to this screen from adding the same label to
            // grayButtons twice.
            if (!grayButtons.Contains((string)System.Windows.Application.Current.Resources["btn_Config_CreateVehicleConfig"]))
                grayButtons.Add((string)System.Windows.Application.Current.Resources["btn_Config_CreateVehicleConfig"]);
            if (!grayButtons.Contains((string)System.Windows.Application.Current.Resources["btn_Config_ManualMode"]))
                grayButtons.Add((string)System.Windows.Application.Current.Resources["btn_Config_ManualMode"]);
            if (!grayButtons.Contains((string)System.Windows.Application.Current.Resources["btn_Config_LoadSavedConfig"]))
                grayButtons.Add((string)System.Windows.Application.Current.Resources["btn_Config_LoadSavedConfig"]);
            button11.IsEnabled = false;
            button12.IsEnabled = false;
            button13.IsEnabled = false;
            button14.IsEnabled = true;
            button11.Opacity = .5;
            button12.Opacity = .5;
            button13.Opacity = .5;
            button14.Opacity = 1;

            LearnSW.IsSelected = true;

            string json = null;

            SwiCpx.StartBackgroundWorkerThread();
            // vehDIP and radioDIP are passed by ref and hold the switch values read here, which
            // decide the request below.
            SwiCpx.USB_getCurrentDipSwitches(ref vehDIP, ref radioDIP);

            // The reachability check always uses the switch value of radioDIP, even when the
            // download below asks for configUART instead.
            if (CheckForInternetConnection(globalWebPage + "radiofunctions&radiodipset=" + radioDIP) && radioDIP > 0)
            {
                // With a vehicle DIP of 0, the switch value of radioDIP names the radio functions.
                // Otherwise the radio config read from the device is sent as the radio DIP, and
                // the next button is enabled.
                if (vehDIP == 0)
                {
                    var webClient = new WebClient();
                    json = webClient.DownloadString(globalWebPage + "radiofunctions&radiodipset=" + radioDIP + "&language=" + AppLanguage);
                    webClient.Dispose();
                }
                else
                {
                    button11.Background = FillBackground("Resources\\" + themeColor + "\\button-bg-double-line.png");
                    button11.IsEnabled = true;
                    button11.Opacity = 1;

                    SwiCpx.StartBackgroundWorkerThread();
                    var configUART = SwiCpx.UMS_getRadioConfig();

                    var webClient = new WebClient();
                    json = webClient.DownloadString(globalWebPage + "radiofunctions&radiodipset=" + configUART + "&language=" + AppLanguage);
                    webClient.Dispose();
                }

                if (json != null)
                {
                    var jsonMapping = new JavaScriptSerializer();
                    Dictionary<string, dynamic> scriptRadioButton = jsonMapping.Deserialize<Dictionary<string, dynamic>>(json);
                    int num_radioFuncs = scriptRadioButton["radio functions"].Count;
                    webRadioFunctions = scriptRadioButton["radio functions"];
                    LearnButtons = AddLearningButtons(webRadioFunctions, SWLearnButton1, SWLearnButton2, SWLearnButton3, SWLearnButton4, SWLearnButton5, SWLearnButton6, SWLearnButton7, SWLearnButton8, SWLearnButton9, SWLearnButton10, SWLearnButton11, SWLearnButton12, SWLearnButton13, SWLearnButton14);
                    SWLearnLabel1.Content = scriptRadioButton["radio"];
                }
            }
            else
                CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Warning_ServerNotAvailable"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);

        }

        /// <summary>
        /// Labels the buttons in order with the functions in rf and hides the rest. The result
        /// always has 14 slots. For example, with 9 functions, buttons 1 to 9 are labelled and
        /// returned at 0 to 8, buttons 10 to 14 are hidden, and slots 9 to 13 stay null. Callers
        /// pass at most 14 buttons, because a 15th labelled button would throw
        /// IndexOutOfRangeException.
        /// </summary>
        private Button[] AddLearningButtons(ArrayList rf, params Button[] Buttons)
        {
            Button[] LBttons = new Button[14];
            int i = 0;
            foreach (var x in Buttons)
            {
                // "  None" stays only on buttons that are hidden below, since every shown button
                // gets a function name.
                x.Content = "  None";
                x.Visibility = Visibility.Visible;
                if (i < rf.Count)
                {
                    x.Content = "  " + rf[i].ToString();
                    LBttons[i] = x;
                    i++;
                }
                else
                {
                    x.Visibility = Visibility.Hidden;
                }
            }
            return LBttons;
        }

    }
}
