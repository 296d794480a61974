/*
 * Handles the DIP-switch and device-programming steps of the main window. The configure button
 * checks the combo selections and copies them into display fields (year1, make1…) and request
 * fields (year2, make2…). It then chooses a route: the switch page, part lookup, or programming
 * the connected device directly. ShowDipsPage and sendConfigProgramming both call
 * getConfigValueFromServer first, which fills webConfigData, webCarDIP and webRadioDIP from a
 * "dipset" query. The first draws those values as switch pictures; the second writes them to the
 * device through SwiCpx and reads them back. The back and next handlers pick tabs from the shared
 * flags isDordevia, universalRoute, deviceProgrammingMode and finalflag, so those must be set
 * before they run.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ControlPro {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Shows the dips page
        /// </summary>
        public void ShowDipsPage()
        {
            // Any exception here, including a bad switch value from the server that Convert cannot
            // turn into an int, ends in the same server-not-available warning.
            try
            {
                // Uses the txt_Vehicle resource so the prefix is localized. For example, "2015",
                // "MakeA", "ModelB" and option "OptC" give "Vehicle: 2015  MakeA  ModelB  OptC",
                // with the mark inserted before the option only in the Dordevia form.
                string car_details = (string)System.Windows.Application.Current.Resources["txt_Vehicle"] + ": " + year1 + "  " + make1 + "  " + model1;

                if (isDordevia)
                    car_details += "  " + mark1;

                car_details += "  " + option1;

                // On the replacement-part route the label shows only the part name, replacing the
                // whole vehicle text built above.
                if (useRadioPartConfig)
                    car_details = radioReplacementPart;

                DIPLabel1.Content = car_details;
                DIPLabel2.Content = radiomake1;

                if (isDordevia)
                {
                    DIPSpartname.Visibility = Visibility.Visible;
                    DIPSpartname.Content = (string)System.Windows.Application.Current.Resources["txt_ModelNumber"] + ": " + PartNameDordevia;
                }
                else
                    DIPSpartname.Visibility = Visibility.Hidden;
                // The query fills webConfigData, webCarDIP and webRadioDIP. If the connection
                // check fails, it shows its own warning and leaves those fields as they were.
                getConfigValueFromServer();

                // webConfigData is only assigned after a successful download, so this block is
                // skipped when no query has succeeded yet.
                if (webConfigData != null)
                {
                    var brushConversion = new System.Windows.Media.BrushConverter();
                    button13.Background = (Brush)FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");
                    // The fields are joined with no separator, so the log line reads as one run of
                    // text.
                    WriteToLog("User selected " + year1 + make1 + model1 + mark1 + option1 + radiomake1);
                    // The server values arrive untyped. Convert accepts either a JSON number or a
                    // numeric string here, and throws on anything else, which lands in the catch
                    // below.
                    int ves_dip = Convert.ToInt32(webCarDIP);
                    int radio_dip = Convert.ToInt32(webRadioDIP);

                    // Every switch is reset to the up picture first, so down positions drawn by an
                    // earlier call do not stay on screen when the new value has those bits clear.
                    var imgbr = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipup"];
                    DIPButton1.Background = imgbr;
                    DIPButton2.Background = imgbr;
                    DIPButton3.Background = imgbr;
                    DIPButton4.Background = imgbr;
                    DIPButton5.Background = imgbr;
                    DIPButton6.Background = imgbr;
                    DIPButton7.Background = imgbr;
                    DIPButton8.Background = imgbr;
                    DIPButton9.Background = imgbr;
                    DIPButton10.Background = imgbr;
                    DIPButton11.Background = imgbr;
                    DIPButton12.Background = imgbr;

                    // Bit j-1 of the vehicle value drives DIPButton j. For example, ves_dip = 5
                    // (binary 101) sets bits 0 and 2, so DIPButton1 and DIPButton3 show the down
                    // picture and the other six stay up.
                    for (int j = 1; j < 9; j++)
                    {
                        bool isSet = !((ves_dip & ((1 << (j - 1)))) == 0);

                        if (isSet)
                        {
                            switch (j)
                            {
                                case 1:
                                    DIPButton1.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 2:
                                    DIPButton2.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 3:
                                    DIPButton3.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 4:
                                    DIPButton4.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 5:
                                    DIPButton5.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 6:
                                    DIPButton6.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 7:
                                    DIPButton7.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 8:
                                    DIPButton8.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;
                            }
                        }
                    }

                    // The radio value drives DIPButton9 to DIPButton12 from its low four bits.
                    // Bits 4 to 7 are tested but have no case, so they change nothing. For
                    // example, radio_dip = 3 puts DIPButton9 and DIPButton10 down.
                    for (int j = 1; j < 9; j++)
                    {
                        bool isSet = !((radio_dip & ((1 << (j - 1)))) == 0);

                        if (isSet)
                        {
                            switch (j)
                            {
                                case 1:
                                    DIPButton9.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 2:
                                    DIPButton10.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 3:
                                    DIPButton11.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;

                                case 4:
                                    DIPButton12.Background = (System.Windows.Media.ImageBrush)System.Windows.Application.Current.Resources["dipdown"];
                                    break;
                            }
                        }
                    }

                    // The tab is selected only after all twelve pictures are set, and only when
                    // server data exists.
                    DIPScreen.IsSelected = true;
                    WriteToLog("DIP screen is selected.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Warning_ServerNotAvailable"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
            }
        }

        /// <summary>
        /// Gets the Config and DIP switch values from the server
        /// </summary>
        private void getConfigValueFromServer()
        {
            string data_string = "";
            // Encoded once here and reused: as product in the Dordevia request, or as
            // radioreplacement otherwise.
            string product = HttpUtility.UrlEncode(radioReplacementPart);

            // On the replacement-part route the vehicle fields are blanked, so the request
            // identifies the setup only by radio and part. These are the shared fields, so they
            // stay empty until the configure button copies the selections in again.
            if (useRadioPartConfig)
                year2 = make2 = option2 = model2 = mark2 = "";

            // Only the product value is URL-encoded; the other fields go in as they are. In the
            // Dordevia form the replacement part is sent as the product. Otherwise the product is
            // the device label and the part goes in radioreplacement.
            if (isDordevia)
            {
                data_string = globalWebPage + "dipset&year=" + year2 + "&make=" + make2 + "&model=" + model2 + "&mark=" + mark2 + "&radio=" + radiomake2 + "&option=" + option2 + "&product=" + product + "&language=" + AppLanguage;
            }
            else
                data_string = globalWebPage + "dipset&year=" + year2 + "&make=" + make2 + "&model=" + model2 + "&radio=" + radiomake2 + "&option=" + option2 + "&product=" + getProductLabel() + "&language=" + AppLanguage + "&radioreplacement=" + product + "&client=pc&appversion=" + buildNumber;

            //if server is succesfully running then get values from server
            if (CheckForInternetConnection(data_string))
            {
                // The using block disposes the client even if DownloadString throws. That
                // exception then goes to the caller.
                using (System.Net.WebClient client = new System.Net.WebClient())
                    webConfigData = client.DownloadString(data_string);
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                // The reply must be a JSON object with both "car dipset" and "radio dipset" keys.
                // A missing key throws KeyNotFoundException to the caller, whose catch handles it.
                var dynObject = serializer.Deserialize<System.Collections.Generic.Dictionary<string, dynamic>>(webConfigData);
                webCarDIP = dynObject["car dipset"];
                webRadioDIP = dynObject["radio dipset"];
            }
            else
            {
                CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Warning_ServerNotAvailable"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
            }
        }

        /// <summary>
        /// Like getConfigValueFromServer, but only webRadioDIP is refreshed; webCarDIP keeps
        /// whatever an earlier query set.
        /// </summary>
        private void getDefConfigValueFromServer()
        {
            string data_string = "";

            // The non-Dordevia request uses manualModeRadio and sends mark, but sends no product.
            if (!isDordevia)
                data_string = globalWebPage + "dipset&year=" + year2 + "&make=" + make2 + "&model=" + model2 + "&radio=" + manualModeRadio + "&option=" + option2 + "&mark=" + mark2 + "&language=" + AppLanguage;
            else
                data_string = globalWebPage + "dipset&year=" + year2 + "&make=" + make2 + "&model=" + model2 + "&radio=" + radiomake2 + "&option=" + option2 + "&product=" + getProductLabel() + "&language=" + AppLanguage + "&radioreplacement=" + HttpUtility.UrlEncode(radioReplacementPart) + "&client=pc&appversion=" + buildNumber;

            //if server is succesfully running then get values from server
            if (CheckForInternetConnection(data_string))
            {
                // If DownloadString throws, the exception leaves this method before Dispose runs.
                System.Net.WebClient client = new System.Net.WebClient();
                webConfigData = client.DownloadString(data_string);
                client.Dispose();
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var dynObject = serializer.Deserialize<System.Collections.Generic.Dictionary<string, dynamic>>(webConfigData);
                webRadioDIP = dynObject["radio dipset"];
            }
            else
            {
                CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Warning_ServerNotAvailable"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
            }
        }

        #region BackToSelVehicle or PickDevice

        //----------------- Back to Select Vehicle-----------------//
        #region Back to CreateConfigPage

        private void ProgrammingModeBack_Click(object sender, RoutedEventArgs e)
        {
            PickDevice.IsSelected = true;
        }

        private void selectionPageBack_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each line sets both the display copy and the request copy from the same
                // selection, with no "&" substitution. A null SelectedItem throws here; the catch
                // shows an error, and the fields assigned before the failure keep their new
                // values.
                make2 = make1 = cb_Make.SelectedItem.ToString();
                model2 = model1 = cb_Model.SelectedItem.ToString();
                year2 = year1 = cb_Year.SelectedItem.ToString();
                option2 = option1 = cb_Option.SelectedItem.ToString();
                radiomake2 = radiomake1 = cb_Radio.SelectedItem.ToString();
                year2 = year1;

                if (isDordevia)
                    mark2 = mark1 = cb_Mark.SelectedItem.ToString();
            }
            catch
            {
                CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Error_SavingFormValues"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
            }

            // Navigation runs even after a failed save. Button names other than the two below
            // leave the current tab as it is.
            Button btn = sender as Button;

            if (btn.Name == "configure1ButtonBack")
            {
                ProgramMode.IsSelected = true;
            }
            else if (btn.Name == "btnPickProgModeButtonBack")
                PickDevice.IsSelected = true;
        }

        #endregion Back to CreateConfigPage

        /// <summary>
        /// Checks the vehicle selections, stores them, then sends the user to the switch page, part
        /// lookup, programming mode or direct programming, depending on isDordevia,
        /// deviceProgrammingMode and whether a device is connected.
        /// </summary>
        private void configure1Button1_Click_1(object sender, RoutedEventArgs e)
        {
            bool entered = false;
            // Cleared first so that a replacement-part route chosen on an earlier click does not
            // carry over when no branch below matches.
            useRadioPartConfig = false;

            if (isDordevia)
            {
                // Index 0 counts as no selection. Option must also be non-null and must differ
                // from the txt_Option text. The Dordevia form also needs a mark.
                if (cb_Make.SelectedIndex != 0 && cb_Model.SelectedIndex != 0 && cb_Year.SelectedIndex != 0 && cb_Radio.SelectedIndex != 0 && cb_Option.SelectedItem != null && cb_Mark.SelectedItem != null && cb_Option.SelectedValue != (string)System.Windows.Application.Current.Resources["txt_Option"])
                {
                    entered = true;
                    useRadioPartConfig = false;
                }
            }
            else
            if (cb_Make.SelectedIndex != 0 && cb_Model.SelectedIndex != 0 && cb_Year.SelectedIndex != 0 && cb_Radio.SelectedIndex != 0 && cb_Option.SelectedItem != null && cb_Option.SelectedValue != (string)System.Windows.Application.Current.Resources["txt_Option"])
            {
                entered = true;
                useRadioPartConfig = false;
            }
            else if (deviceProgramming == (string)System.Windows.Application.Current.Resources["Device1"] || getProductLabel() == (string)System.Windows.Application.Current.Resources["Device1"] || currentDeviceName == (string)System.Windows.Application.Current.Resources["Device1"])
            {
                // With no part list loaded there is no selected value, which counts as no part.
                if ((cb_Radio.SelectedIndex != 0 && !((string.IsNullOrWhiteSpace(cb_RadioReplacementPart.SelectedValue?.ToString()) || cb_RadioReplacementPart.SelectedIndex == 0))))
                {
                    entered = true;
                    useRadioPartConfig = true;
                }
            }
            // When nothing matched, the fill-out-all-boxes message is shown and no field changes.
            if (entered)
            {
                // These run on the replacement-part route as well. There make, model, year and
                // option were never checked, so a null selection in any of them throws here.
                make1 = cb_Make.SelectedItem.ToString();
                model1 = cb_Model.SelectedItem.ToString();
                year1 = cb_Year.SelectedItem.ToString();
                option1 = cb_Option.SelectedItem.ToString();
                radiomake1 = cb_Radio.SelectedItem.ToString();
                // The config value comes from the item's Value and the part name from its Text. At
                // index 0 with a non-null selection, radioReplacementConfig still takes that first
                // item's Value while radioReplacementPart becomes "".
                radioReplacementConfig = cb_RadioReplacementPart.SelectedValue == null ? "" : ((ComboboxItem)cb_RadioReplacementPart.SelectedValue).Value.ToString();
                if (cb_RadioReplacementPart.SelectedValue != null)
                {
                    radioReplacementPart = cb_RadioReplacementPart.SelectedIndex == 0 ? "" : ((ComboboxItem)cb_RadioReplacementPart.SelectedValue).Text.ToString();
                }
                else
                    radioReplacementPart = "";

                // The part name is written to the device label only on the part route, only with a
                // device connected, and only when a real part was chosen.
                if (useRadioPartConfig && SwiCpx.isConnected() && radioReplacementPart != "")
                    SetLabel(radioReplacementPart);

                // Outside the Dordevia form only mark1 is cleared; mark2 keeps its earlier value.
                if (isDordevia)
                {
                    mark1 = cb_Mark.SelectedItem.ToString();
                    mark2 = mark1;
                }
                else
                    mark1 = "";
                // The request copies start equal to the display values. Each block below replaces
                // only a copy whose value contains "&". For example, make1 "A&B" gives make2
                // "A0x3CE9B", while make1 keeps "A&B" for labels.
                year2 = year1;
                make2 = make1;
                model2 = model1;
                radiomake2 = radiomake1;
                option2 = option1;
                // The request copies go into the query string without URL encoding, and a raw "&"
                // there would end the parameter early.
                if (year1.Contains("&"))
                {
                    var vlue = new System.Text.StringBuilder(year1);
                    // Replaces all occurrences of the string "&" with the string "0x3CE9" in the builder.
                    vlue.Replace("&", "0x3CE9");
                    year2 = vlue.ToString();
                    vlue.Clear();
                    vlue = null;
                }

                if (make1.Contains("&"))
                {
                    var vlue = new System.Text.StringBuilder(make1);
                    // Replaces all occurrences of the string "&" with the string "0x3CE9" in the builder.
                    vlue.Replace("&", "0x3CE9");
                    make2 = vlue.ToString();
                    vlue.Clear();
                    vlue = null;
                }
                if (model1.Contains("&"))
                {
                    var vlue = new System.Text.StringBuilder(model1);
                    // Replaces all occurrences of the string "&" with the string "0x3CE9" in the builder.
                    vlue.Replace("&", "0x3CE9");
                    model2 = vlue.ToString();
                    vlue.Clear();
                    vlue = null;
                }

                if (mark1.Contains("&"))
                {
                    var vlue = new System.Text.StringBuilder(mark1);
                    // Replaces all occurrences of the string "&" with the string "0x3CE9" in the builder.
                    vlue.Replace("&", "0x3CE9");
                    mark2 = vlue.ToString();
                    vlue.Clear();
                    vlue = null;
                }

                if (option1.Contains("&"))
                {
                    var vlue = new System.Text.StringBuilder(option1);
                    // Replaces all occurrences of the string "&" with the string "0x3CE9" in the builder.
                    vlue.Replace("&", "0x3CE9");
                    option2 = vlue.ToString();
                    vlue.Clear();
                    vlue = null;
                }

                if (radiomake1.Contains("&"))
                {
                    var vlue = new System.Text.StringBuilder(radiomake1);
                    // Replaces all occurrences of the string "&" with the string "0x3CE9" in the builder.
                    vlue.Replace("&", "0x3CE9");
                    radiomake2 = vlue.ToString();
                    vlue.Clear();
                    vlue = null;
                }

                // Outside Dordevia, when no mode is chosen yet, the user picks one if no device is
                // connected. If a device is connected, the mode is forced to Computer and
                // programming follows below.
                if (deviceProgrammingMode != "DIPS" && deviceProgrammingMode != "Computer" && !isDordevia)
                {
                    if (!SwiCpx.isConnected())
                        ProgramMode.IsSelected = true;
                    else
                        deviceProgrammingMode = "Computer";
                }
                // Dordevia selections always go through part lookup, whatever the programming mode.
                if (isDordevia)
                {
                    ShowPickDevice();
                }
                else
                if (deviceProgrammingMode == "DIPS")
                {
                    if (!isDordevia)
                        ShowDipsPage();
                    else
                        PickDevice.IsSelected = true;
                }
                else if (deviceProgrammingMode == "Computer")
                {
                    // Computer mode needs a connected device; without one the user is only asked
                    // to connect it.
                    if (!SwiCpx.isConnected())
                    {
                        CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Message_connectyourdevice"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                    }
                    else
                    if (isDordevia)
                        ShowPickDevice();
                    else
                        ShowSuccessProg();
                }
            }
            else
                CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Message_filloutallboxesConfigScreen"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
        }

        #endregion BackToSelVehicle or PickDevice

        /// <summary>
        /// Outside the Dordevia form, a connected device whose product label equals Device1 or
        /// Device2 goes straight to configuration in Computer mode; every other case goes to the
        /// device-picking tab. In the Dordevia form, the part lookup decides between the universal
        /// route and device picking.
        /// </summary>
        private void ShowPickDevice()
        {
            if (!isDordevia)
            {
                if (SwiCpx.isConnected())
                {
                    string device_type = getProductLabel();
                    if (device_type == (string)System.Windows.Application.Current.Resources["Device1"] || device_type == (string)System.Windows.Application.Current.Resources["Device2"])
                    {
                        bool program = true;
                        // The match ignores case. A label containing "cp2" sets Device1 and one
                        // containing "cp5" sets Device2. A label containing neither leaves
                        // deviceProgramming unchanged, but still continues to configuration.
                        if (device_type.ToLower().Contains("cp2"))
                            deviceProgramming = (string)System.Windows.Application.Current.Resources["Device1"];
                        else if (device_type.ToLower().Contains("cp5"))
                            deviceProgramming = (string)System.Windows.Application.Current.Resources["Device2"];
                        if (program)
                        {
                            deviceProgrammingMode = "Computer";
                            ShowCreateConfigure();
                        }
                        else
                            PickDevice.IsSelected = true;
                    }
                    else
                        PickDevice.IsSelected = true;
                }
                else
                {
                    PickDevice.IsSelected = true;
                }
            }
            else
            {
                // Both start as new objects, so when getPartname returns no part list the
                // part_list check below still has an object to read.
                universal = new CP2partNames();
                vehiclespecific = new CP2partNames();
                cp2parts result = getPartname();

                if (result.part != null)
                {
                    // Find returns the first group whose producttype contains the given text. A
                    // name containing both texts could match both lookups.
                    universal = result.part.Find(x => x.producttype.Contains("CP2-UNI"));
                    vehiclespecific = result.part.Find(x => x.producttype.Contains("VEHICLE_SPECIFIC"));
                }
                string Universalpartno = "";
                string Vechileparno = "";

                // If either group has no part list, only the no-data warning is shown and no tab
                // changes.
                if (universal.part_list == null || vehiclespecific.part_list == null)
                {
                    CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Warning_NoCP2CarDataFound"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                }
                else
                {
                    // ElementAtOrDefault guards an empty list, leaving the part number as "" in
                    // that case.
                    if (universal.part_list.ElementAtOrDefault(0) != null)
                        Universalpartno = universal.part_list[0].partnumber;
                    if (vehiclespecific.part_list.ElementAtOrDefault(0) != null)
                        Vechileparno = vehiclespecific.part_list[0].partnumber;

                    // Only "at least one universal part and no vehicle-specific part" takes the
                    // universal route. For example, counts 1 and 0 do; counts 1 and 2, 0 and 3, or
                    // 0 and 0 all go to device picking.
                    if (universal.count >= 1 && vehiclespecific.count == 0)
                    {
                        // The universal part number is written as the label only when no device is
                        // connected; PartNameDordevia is set either way.
                        if (!SwiCpx.isConnected())
                            SetLabel(Universalpartno);
                        PartNameDordevia = Universalpartno;
                        ProgramMode.IsSelected = true;
                        // universalRoute is only ever set true here, never cleared. Later next and
                        // back handlers read it to choose their targets.
                        universalRoute = true;
                    }
                    else if (universal.count == 0 && vehiclespecific.count >= 1)
                    {
                        PickDevice.IsSelected = true;
                    }
                    else
                        PickDevice.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// Programs the connected device, then shows the result page with a green success or red
        /// failure text and picture.
        /// </summary>
        private void ShowSuccessProg()
        {
            // The programming runs to completion first, and it may select the learn or mapping
            // tab. Because SuccessfulProg is selected after it returns, SuccessfulProg is the tab
            // chosen last.
            bool isProgram = sendConfigProgramming();
            SuccessfulProg.IsSelected = true;

            var image = new System.Windows.Media.Imaging.BitmapImage();

            if (isProgram)
            {
                // Both result pictures load from the blue folder, unlike the backgrounds
                // elsewhere, which use themeColor.
                image = new BitmapImage(new Uri("/ControlPro;component/Resources/blue/successfulprogram_yes.png", UriKind.Relative));
                successfullyprogimg.Source = image;

                txt_SuccessfulProg.Text = (string)System.Windows.Application.Current.Resources["Success_programmingdevice"];
                successfullyprogResult.Text = (string)System.Windows.Application.Current.Resources["txt_SuccessfullyProgrammed"];
                successfullyprogResult.Foreground = Brushes.Green;
            }
            else
            {
                image = new BitmapImage(new Uri("/ControlPro;component/Resources/blue/successfulprogram_no.png", UriKind.Relative));
                successfullyprogimg.Source = image;

                txt_SuccessfulProg.Text = (string)System.Windows.Application.Current.Resources["Failure_programmingdevice"];
                successfullyprogResult.Text = (string)System.Windows.Application.Current.Resources["txt_FailureProgrammed"];
                successfullyprogResult.Foreground = Brushes.Red;
            }
        }

        /// <summary>
        /// Returns true only when the vehicle and radio values read back from the device equal the
        /// server values just written. It returns false when no device is connected, when the
        /// vehicle switches read anything but 255, when either write does not return 1, or on any
        /// exception.
        /// </summary>
        private bool sendConfigProgramming()
        {
            bool flag = false;
            try
            {
                if (SwiCpx.isConnected())
                {
                    // Each SwiCpx device call in this method is preceded by
                    // StartBackgroundWorkerThread; keep that pairing when adding calls.
                    SwiCpx.StartBackgroundWorkerThread();
                    byte webConfigCarCurrent = SwiCpx.UMS_getVehicleConfig();

                    SwiCpx.StartBackgroundWorkerThread();
                    byte webConfigRadioCurrent = SwiCpx.UMS_getRadioConfig();

                    // Fetches the server's switch values for the current selection. A missing key
                    // or failed download throws into the catch below, which makes the method
                    // return false.
                    getConfigValueFromServer();
                    InitailButton1to4Color(themeColor);
                    InitialButton11to16Color(themeColor);
                    menu_Configbtn.Background = (Brush)FillBackground("Resources\\" + themeColor + "\\config-icon-hover.png");
                    byte carConfig = 0;

                    // Convert.ToByte throws OverflowException for a value above 255, which also
                    // ends up as a false result.
                    carConfig = Convert.ToByte(webCarDIP);
                    byte radioConfig = Convert.ToByte(webRadioDIP);

                    SwiCpx.StartBackgroundWorkerThread();
                    // Both current switch readings are written into the shared vehDIP and radioDIP
                    // fields by reference.
                    SwiCpx.USB_getCurrentDipSwitches(ref vehDIP, ref radioDIP);

                    // The vehicle switches must read exactly 255 before anything is written. Any
                    // other reading shows the PutDipsDown2 warning and returns false with the
                    // device unchanged.
                    if (vehDIP != 255)
                    {
                        CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Warning_PutDipsDown2"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                        flag = false;
                        return flag;
                    }

                    SwiCpx.StartBackgroundWorkerThread();
                    byte isTrueSetVehicleConfig = SwiCpx.UMS_setVehicleConfig(carConfig);

                    SwiCpx.StartBackgroundWorkerThread();
                    byte isTrueSetRadioConfig = SwiCpx.UMS_setRadioConfig(radioConfig);

                    // Both writes must report 1. If the vehicle write succeeds and the radio write
                    // fails, the vehicle value stays on the device when this returns false.
                    if (isTrueSetVehicleConfig != 1 || isTrueSetRadioConfig != 1)
                    {
                        CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Error_FailedUMS"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                        flag = false;
                        return flag;
                    }

                    // The Dordevia form also needs a mark. If any field is null, the memory text
                    // and the tab change are skipped, but the readback check at the end still
                    // runs.
                    bool car_combi_entered = false;
                    if (isDordevia)
                    {
                        if (year1 != null && make1 != null && model1 != null && mark1 != null && option1 != null)
                            car_combi_entered = true;
                    }
                    else
                    {
                        if (year1 != null && make1 != null && model1 != null && option1 != null)
                            car_combi_entered = true;
                    }

                    if (car_combi_entered)
                    {
                        string carString = "";

                        // On the part route the year slot holds 9999 and the part name fills both
                        // make and model; for part "RP-1" the text is "9999/RP-1/RP-1".
                        if (useRadioPartConfig)
                            carString = "9999/" + radioReplacementPart + "/" + radioReplacementPart;
                        else
                            carString = year1 + "/" + make1 + "/" + model1;

                        if (isDordevia)
                            carString += "/" + mark1;

                        if (carString != null)
                        {
                            // ASCII encoding gives one byte per character, with non-ASCII
                            // characters becoming "?", so the byte count equals the string length.
                            // User memory takes at most 32 bytes: "2015/MakeA/ModelB" (17 bytes)
                            // is sent whole, and a 40-character string is cut to its first 32.
                            byte[] data = System.Text.Encoding.ASCII.GetBytes(carString);

                            if (data.Length < 33)
                            {
                                SwiCpx.StartBackgroundWorkerThread();
                                byte mem = SwiCpx.SetUserMemory(data);
                                // A nonzero result only shows an error; programming continues and
                                // the method can still return true.
                                if (mem != 0)
                                {
                                    CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Error_FailedMemory"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                                }
                            }
                            else
                            {
                                byte[] data1 = System.Text.Encoding.ASCII.GetBytes(carString.Substring(0, 32));

                                SwiCpx.StartBackgroundWorkerThread();
                                byte mem = SwiCpx.SetUserMemory(data1);
                                if (mem != 0)
                                {
                                    CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Error_FailedMemory"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
                                }
                            }
                        }
                        // A vehicle value of "0" leads to the steering-wheel learning screen. Any
                        // other value builds the remap tables from the server values and sends
                        // them to the device before showing the mapping tab.
                        if (webCarDIP.ToString() == "0")
                        {
                            button14.Background = (Brush)FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");
                            LearnScreenTrigger();
                            LearnSW.IsSelected = true;
                        }
                        else
                        {
                            button13.Background = (Brush)FillBackground("Resources\\" + themeColor + "\\button-bg-double-line-hover.png");
                            Button1Press();
                            SWMapping.IsSelected = true;
                            // RemappingFromWeb fills both 16-byte tables by reference, and
                            // AMS_setRemapTable then sends them to the device.
                            byte[] HdFile = new byte[16];
                            byte[] LdFile = new byte[16];
                            RemappingFromWeb(carConfig.ToString(), radioConfig.ToString(), ref HdFile, ref LdFile);

                            SwiCpx.StartBackgroundWorkerThread();
                            SwiCpx.AMS_setRemapTable(ref HdFile, ref LdFile);

                            MappingScreenTrigger();
                            WriteToLog("Mapping screen is selected.");
                            string car_details = year1 + "  " + make1 + "  " + model1;
                            if (isDordevia)
                                car_details += "  " + mark1;
                            car_details += "  " + option1;
                            VehicleLabel.Content = "Vehicle: " + car_details;
                            RadioLabel.Content = "Radio: " + radiomake1;
                        }
                    }

                    // The values are read back after all writes; the result depends only on
                    // whether they equal carConfig and radioConfig.
                    SwiCpx.StartBackgroundWorkerThread();
                    byte webChangedConfigCarCurrent = SwiCpx.UMS_getVehicleConfig();

                    SwiCpx.StartBackgroundWorkerThread();
                    byte webChangedConfigRadioCurrent = SwiCpx.UMS_getRadioConfig();
                    if (carConfig == webChangedConfigCarCurrent && webChangedConfigRadioCurrent == radioConfig)
                        flag = true;
                    else
                        flag = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only written to the console, so the caller sees just a false
                // result.
                Console.WriteLine(ex.Message);
            }
            return flag;
        }

        /// <summary>
        /// finalflag records which page led to the completed-programming page. Any value other than
        /// the three listed, null included, goes back to custom button mapping.
        /// </summary>
        private void CompletedProgrammingButtonBack_Click(object sender, RoutedEventArgs e)
        {
            if (finalflag == "wiring")
                wiringshow_click(sender, e);
            else if (finalflag == "DefaultButtonList")
                DefaultButtonListShow();
            else if (finalflag == "swmapping")
                SWMapping.IsSelected = true;
            else
                CustomizeButtonsMapping.IsSelected = true;
        }

        /// <summary>
        /// SWMapping back button
        /// go back to Programing Mode screen or custom buttons screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSWMappingBack_Click(object sender, RoutedEventArgs e)
        {
            // Outside the Dordevia non-universal route, back always goes to custom button mapping.
            // On that route it follows the device state: connected goes to the result page, DIPS
            // mode to the switch page, otherwise programming mode.
            if (isDordevia && !universalRoute)
            {
                // On the Dordevia non-universal route, a connected device returns to the result
                // page, DIPS mode returns to the switch page, and anything else returns to
                // programming mode.
                if (SwiCpx.isConnected())
                    SuccessfulProg.IsSelected = true;
                else if (deviceProgrammingMode == "DIPS")
                    DIPScreen.IsSelected = true;
                else
                    ProgramMode.IsSelected = true;
            }
            else
                CustomizeButtonsMapping.IsSelected = true;
        }

        /// <summary>
        /// SW Mapping Next button
        /// Sends the mapping, then shows the completed programming page or the wiring screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SWMappingNext_click(object sender, RoutedEventArgs e)
        {
            // The mapping is sent first. The page change below follows whatever the send did.
            SendToCPButton_Click(sender, e);
            if (isDordevia && !universalRoute)
            {
                // Lets the completed-programming back button return to this mapping page.
                finalflag = "swmapping";
                CompletedProgramming.IsSelected = true;
            }
            else
                wiringshow_click(sender, e);
        }

        /// <summary>
        /// DIP page next button
        /// Shows the button mapping, custom buttons or wiring screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DIPButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // A Dordevia session off the universal route goes to button mapping, and a
            // non-Dordevia session on it goes to custom buttons.
            WriteToLog("DIP screen next button is pressed.");
            // Dordevia with universalRoute falls through to the wiring screen, as does non-Dordevia
            // without it.
            if (isDordevia && !universalRoute)
                buttonmappingshow_click(sender, e);
            else if (!isDordevia && universalRoute)
                CustomizeButtonsMapping.IsSelected = true;
            else
                wiringshow_click(sender, e);
        }

        /// <summary>
        /// In the Dordevia form the return button goes to programming mode; otherwise it goes back
        /// to configuration.
        /// </summary>
        private void DIPButton13_Click(object sender, RoutedEventArgs e)
        {
            if (isDordevia)
                ProgramMode.IsSelected = true;
            else
            {
                WriteToLog("DIP screen return button is pressed.");
                ShowCreateConfigure();
            }
        }

        private void DIPButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            WriteToLog("DIP screen 'Print' button is selected.");

            try
            {
                // PrintVisual is called without ShowDialog, so no printer choice is offered. The
                // grid is sent to the dialog's default print queue as it is currently drawn.
                var pd = new PrintDialog();

                pd.PrintVisual(DIPScreenGrid, "DIP switches printing");
            }
            catch (Exception ex)
            {
                // Any print failure, such as having no usable printer, is logged in full and shown
                // with the Error_printing message, and the window stays on the switch page.
                WriteToLog("error Printing: " + ex.ToString());
                CustomMsg1.Show1((string)System.Windows.Application.Current.Resources["Error_printing"], (string)System.Windows.Application.Current.Resources["txt_OK"], this);
            }
        }
    }
}
#pragma warning restore 1591
