/*
 * Builds the steering-wheel mapping screen from what the connected module reports, optionally
 * enriched with button and radio-function lists downloaded as JSON from the configured web page.
 * It reads the vehicle and radio configuration bytes, the remap table and the user memory string
 * from SwiCpx, then takes one of three paths: the device bytes, the current switch positions, or
 * the web selections held in webCarDIP and webRadioDIP. Each path ends by showing the mapping
 * table and headers, and the navigation and send buttons are then set from the make, model, year,
 * radio, option and replacement-part selections. Any exception along the way shows an error
 * message, logs it and returns to the create-configuration screen.
 */
using System;

namespace ControlPro
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        private void MappingScreenTrigger()
        {
            System.Console.Write("---- IN mapping screen trigger");
            this.WriteToLog("In mapping screen trigger");
            try
            {
                // The wait cursor is switched back to the arrow only after the try/catch, so it
                // stays up through every device read and web download below.
                this.Cursor = System.Windows.Input.Cursors.Wait;
                // The enabled state set here from the connection is not final: the navigation
                // block at the end sets SendToCPButton again in both of its branches, enabled only
                // while the module is connected.
                if (!this.SwiCpx.isConnected())
                {
                    this.SendToCPButton.IsEnabled = false;
                    this.SendToCPButton.Opacity = 0.5;
                }
                if (this.SwiCpx.isConnected())
                {
                    this.SendToCPButton.IsEnabled = true;
                    this.SendToCPButton.Opacity = 1.0;
                }
                // The image path is built from the theme folder, for example themeColor "Dark"
                // gives "Resources\Dark\button-bg-double-line.png". Buttons 12 and 13 end up
                // enabled at full opacity, with 13 given the hover image, while 14 is disabled at
                // half opacity.
                this.button12.Background = ((System.Windows.Media.Brush)this.FillBackground((("Resources\\" + this.themeColor) + "\\button-bg-double-line.png")));
                this.button12.IsEnabled = true;
                this.button12.Opacity = 1.0;
                this.button13.Background = ((System.Windows.Media.Brush)this.FillBackground((("Resources\\" + this.themeColor) + "\\button-bg-double-line-hover.png")));
                this.button13.IsEnabled = true;
                this.button13.Opacity = 1.0;
                this.button14.Background = ((System.Windows.Media.Brush)this.FillBackground((("Resources\\" + this.themeColor) + "\\button-bg-double-line.png")));
                this.button14.IsEnabled = false;
                this.button14.Opacity = 0.5;
                // Each SwiCpx query in this sequence is preceded by its own
                // StartBackgroundWorkerThread call. The four reads then run in this order: vehicle
                // config, radio config, remap table and user memory.
                this.SwiCpx.StartBackgroundWorkerThread();
                byte CarDIP = this.SwiCpx.UMS_getVehicleConfig();
                this.SwiCpx.StartBackgroundWorkerThread();
                byte RadioDIP = this.SwiCpx.UMS_getRadioConfig();
                // Both 16-byte buffers are filled by reference from the module, but only element 0
                // of each is inspected afterwards.
                byte[] REMAPTABLE = new byte[16];
                byte[] FUNCTIONS = new byte[16];
                this.SwiCpx.StartBackgroundWorkerThread();
                this.SwiCpx.AMS_getRemapTable(ref REMAPTABLE, ref FUNCTIONS);
                this.SwiCpx.StartBackgroundWorkerThread();
                // The user memory string is passed to ShowMappingHeaders in every branch below,
                // including the fallback that has no configuration values.
                string result = this.SwiCpx.getUserMemory();
                // The device values are used only when neither configuration byte is 255 or 0. If
                // either one is, control goes to the else branch, which reads the switch positions
                // instead.
                if (((CarDIP != 255)
                            && ((RadioDIP != 255)
                            && ((CarDIP != 0)
                            && (RadioDIP != 0)))))
                {
                    this.ShowMappingHeaders(Convert.ToString(RadioDIP), result);
                    // The list starts empty and is only replaced when the car-buttons download
                    // runs. ComboBoxInit and AddRadioFuntions later receive it either way, so they
                    // get an empty list if that request is skipped.
                    System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                    // The byte is concatenated as decimal text, so CarDIP 12 with AppLanguage "en"
                    // gives globalWebPage + "carbuttons&cardipset=12&language=en". The same URL is
                    // then checked and downloaded.
                    if (this.CheckForInternetConnection((((((this.globalWebPage + "carbuttons&cardipset=") + CarDIP) + "&language=") + this.AppLanguage))))
                    {
                        string jsonRecord;
                        using (System.Net.WebClient webClient = new System.Net.WebClient())
                            jsonRecord = webClient.DownloadString((((((this.globalWebPage + "carbuttons&cardipset=") + CarDIP) + "&language=") + this.AppLanguage)));
                        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        // The JSON is expected to hold a "car buttons" key whose value the
                        // serializer produces as an ArrayList. A missing key or another shape
                        // throws and ends up in the catch block.
                        System.Collections.Generic.Dictionary<string, object> dictionary = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(jsonRecord);
                        int totalElements = (int)((dynamic)dictionary["car buttons"]).Count;
                        arrayList = ((System.Collections.ArrayList)(dictionary["car buttons"]));
                        // The sixteen configure5 buttons are initialised first and then filled
                        // from the downloaded list, and both calls receive them in the same order.
                        this.ButtonInit(new System.Windows.Controls.Button[] {
                            this.configure5Button2,
                            this.configure5Button3,
                            this.configure5Button4,
                            this.configure5Button5,
                            this.configure5Button6,
                            this.configure5Button7,
                            this.configure5Button8,
                            this.configure5Button9,
                            this.configure5Button10,
                            this.configure5Button11,
                            this.configure5Button12,
                            this.configure5Button13,
                            this.configure5Button14,
                            this.configure5Button15,
                            this.configure5Button16,
                            this.configure5Button17});
                        this.AddSWButtons(arrayList, new System.Windows.Controls.Button[] {
                            this.configure5Button2,
                            this.configure5Button3,
                            this.configure5Button4,
                            this.configure5Button5,
                            this.configure5Button6,
                            this.configure5Button7,
                            this.configure5Button8,
                            this.configure5Button9,
                            this.configure5Button10,
                            this.configure5Button11,
                            this.configure5Button12,
                            this.configure5Button13,
                            this.configure5Button14,
                            this.configure5Button15,
                            this.configure5Button16,
                            this.configure5Button17});
                    }
                    // The reachability check uses the URL without the radio parameter, while the
                    // download below adds "&radio=" plus radiomake2. The two requests are
                    // therefore not identical.
                    if (this.CheckForInternetConnection((((((this.globalWebPage + "radiofunctions&radiodipset=") + RadioDIP) + "&language=") + this.AppLanguage))))
                    {
                        // The thirty-two combo boxes are initialised before the radio functions
                        // are downloaded, so they are already reset even if the response later
                        // turns out to be null.
                        this.ComboBoxInit(arrayList, new System.Windows.Controls.ComboBox[] {
                            this.configure5ComboBox1,
                            this.configure5ComboBox2,
                            this.configure5ComboBox3,
                            this.configure5ComboBox4,
                            this.configure5ComboBox5,
                            this.configure5ComboBox6,
                            this.configure5ComboBox7,
                            this.configure5ComboBox8,
                            this.configure5ComboBox9,
                            this.configure5ComboBox10,
                            this.configure5ComboBox11,
                            this.configure5ComboBox12,
                            this.configure5ComboBox13,
                            this.configure5ComboBox14,
                            this.configure5ComboBox15,
                            this.configure5ComboBox16,
                            this.configure5ComboBox17,
                            this.configure5ComboBox18,
                            this.configure5ComboBox19,
                            this.configure5ComboBox20,
                            this.configure5ComboBox21,
                            this.configure5ComboBox22,
                            this.configure5ComboBox23,
                            this.configure5ComboBox24,
                            this.configure5ComboBox25,
                            this.configure5ComboBox26,
                            this.configure5ComboBox27,
                            this.configure5ComboBox28,
                            this.configure5ComboBox29,
                            this.configure5ComboBox30,
                            this.configure5ComboBox31,
                            this.configure5ComboBox32});
                        string radio;
                        using (System.Net.WebClient radioClient = new System.Net.WebClient())
                            radio = radioClient.DownloadString((((((((this.globalWebPage + "radiofunctions&radiodipset=") + RadioDIP) + "&radio=") + this.radiomake2) + "&language=") + this.AppLanguage)));
                        if (radio != null)
                        {
                            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                            System.Collections.Generic.Dictionary<string, object> dictionary = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(radio);
                            // The value under "radio functions" is indexed as a list of strings.
                            // Each entry is cast to string, so a non-string element throws.
                            int totalElements = (int)((dynamic)dictionary["radio functions"]).Count;
                            dynamic temp_val = dictionary["radio functions"];
                            System.Collections.Generic.List<string> functions = new System.Collections.Generic.List<string>();
                            for (int i = 0; (i < totalElements); i = (i + 1))
                            {
                                // The localized "None" entry is inserted once, ahead of the first
                                // downloaded function. Three downloaded functions therefore give
                                // ["None", f0, f1, f2], and an empty array gives an empty list
                                // with no "None" entry.
                                if ((i == 0))
                                {
                                    functions.Add(((string)(System.Windows.Application.Current.Resources["txt_None"])));
                                }
                                string func = (string)temp_val[i];
                                functions.Add(((string)(func)));
                            }

                            // The function list and the car-buttons list go to the same thirty-two
                            // combo boxes that ComboBoxInit prepared, in the same order.
                            this.AddRadioFuntions(arrayList, functions, new System.Windows.Controls.ComboBox[] {
                                this.configure5ComboBox1,
                                this.configure5ComboBox2,
                                this.configure5ComboBox3,
                                this.configure5ComboBox4,
                                this.configure5ComboBox5,
                                this.configure5ComboBox6,
                                this.configure5ComboBox7,
                                this.configure5ComboBox8,
                                this.configure5ComboBox9,
                                this.configure5ComboBox10,
                                this.configure5ComboBox11,
                                this.configure5ComboBox12,
                                this.configure5ComboBox13,
                                this.configure5ComboBox14,
                                this.configure5ComboBox15,
                                this.configure5ComboBox16,
                                this.configure5ComboBox17,
                                this.configure5ComboBox18,
                                this.configure5ComboBox19,
                                this.configure5ComboBox20,
                                this.configure5ComboBox21,
                                this.configure5ComboBox22,
                                this.configure5ComboBox23,
                                this.configure5ComboBox24,
                                this.configure5ComboBox25,
                                this.configure5ComboBox26,
                                this.configure5ComboBox27,
                                this.configure5ComboBox28,
                                this.configure5ComboBox29,
                                this.configure5ComboBox30,
                                this.configure5ComboBox31,
                                this.configure5ComboBox32});
                        }

                        // A new binder is built over the same thirty-two boxes whenever the radio
                        // URL check passes. This happens even when the downloaded response was
                        // null and no functions were added.
                        ControlPro.ComboBoxBinder binder = new ControlPro.ComboBoxBinder();
                        binder.Add(new System.Windows.Controls.ComboBox[] {
                            this.configure5ComboBox1,
                            this.configure5ComboBox2,
                            this.configure5ComboBox3,
                            this.configure5ComboBox4,
                            this.configure5ComboBox5,
                            this.configure5ComboBox6,
                            this.configure5ComboBox7,
                            this.configure5ComboBox8,
                            this.configure5ComboBox9,
                            this.configure5ComboBox10,
                            this.configure5ComboBox11,
                            this.configure5ComboBox12,
                            this.configure5ComboBox13,
                            this.configure5ComboBox14,
                            this.configure5ComboBox15,
                            this.configure5ComboBox16,
                            this.configure5ComboBox17,
                            this.configure5ComboBox18,
                            this.configure5ComboBox19,
                            this.configure5ComboBox20,
                            this.configure5ComboBox21,
                            this.configure5ComboBox22,
                            this.configure5ComboBox23,
                            this.configure5ComboBox24,
                            this.configure5ComboBox25,
                            this.configure5ComboBox26,
                            this.configure5ComboBox27,
                            this.configure5ComboBox28,
                            this.configure5ComboBox29,
                            this.configure5ComboBox30,
                            this.configure5ComboBox31,
                            this.configure5ComboBox32});
                    }

                    // This condition and the next are exact complements, so ShowMappingTable runs
                    // once with CarDIP and RadioDIP whatever the first bytes of the remap buffers
                    // hold.
                    if (((REMAPTABLE[0] != 255)
                                && ((FUNCTIONS[0] != 255)
                                && ((REMAPTABLE[0] != 0)
                                && (FUNCTIONS[0] != 0)))))
                    {
                        this.ShowMappingTable(Convert.ToString(CarDIP), Convert.ToString(RadioDIP));
                    }

                    if (((REMAPTABLE[0] == 255)
                                || ((FUNCTIONS[0] == 255)
                                || ((REMAPTABLE[0] == 0)
                                || (FUNCTIONS[0] == 0)))))
                    {
                        this.ShowMappingTable(Convert.ToString(CarDIP), Convert.ToString(RadioDIP));
                    }
                }
                else
                {
                    // This branch runs when a configuration byte was 255 or 0. The bytes start at
                    // 0 and are overwritten by reference with the current switch positions.
                    byte DIP1BYTE = 0;
                    byte DIP2BYTE = 0;
                    this.SwiCpx.StartBackgroundWorkerThread();
                    this.SwiCpx.USB_getCurrentDipSwitches(ref DIP1BYTE, ref DIP2BYTE);
                    // The test is not symmetric: DIP1BYTE is rejected only when it is 255, and
                    // DIP2BYTE only when it is 0. DIP2BYTE is the value passed to the headers.
                    if (((DIP1BYTE != 255)
                                && (DIP2BYTE != 0)))
                    {
                        // Buttons and functions are added first, then the table, then the headers.
                        // The same order is used in the web-selection fallback below.
                        this.MappingAddAllButtonsAndFunctions(Convert.ToString(DIP1BYTE), Convert.ToString(DIP2BYTE));
                        this.ShowMappingTable(Convert.ToString(DIP1BYTE), Convert.ToString(DIP2BYTE));
                        this.ShowMappingHeaders(Convert.ToString(DIP2BYTE), result);
                    }
                    else
                    {
                        // With no usable switch values, the configuration strings held from the
                        // web selection are used, but only while the option and radio combo boxes
                        // also have a selection.
                        if (((this.webCarDIP != null)
                                    && ((this.webRadioDIP != null)
                                    && ((this.cb_Option.SelectedItem != null)
                                    && (this.cb_Radio.SelectedItem != null)))))
                        {
                            this.MappingAddAllButtonsAndFunctions(this.webCarDIP, this.webRadioDIP);
                            this.ShowMappingTable(this.webCarDIP, this.webRadioDIP);
                            this.ShowMappingHeaders(this.webRadioDIP, result);
                        }
                        else
                        {
                            // With no configuration at all, only the headers are shown, with a
                            // null configuration and the user memory string.
                            this.ShowMappingHeaders(null, result);
                        }
                    }
                }

                // Both texts come from the application resources. A selection counts as unset when
                // its value contains "-- " followed by the localized select text, and the vehicle
                // counts as unusable when the vehicle label contains the localized unavailable
                // text.
                string SelectUnavailable1 = ((string)(System.Windows.Application.Current.Resources["txt_Unavailable"]));
                string SelectValue = ("-- " + ((string)(System.Windows.Application.Current.Resources["txt_Select"])));
                // Navigation is allowed on either of two paths. The first is a complete vehicle
                // choice: make, model, year, radio and option all selected, with neither the
                // placeholder nor the unavailable label present. The second is a replacement part
                // plus a radio, both selected and neither showing the placeholder.
                if (((this.cb_Make.SelectedItem != null)
                            && (this.cb_Model.SelectedItem != null)
                            && (this.cb_Year.SelectedItem != null)
                            && (this.cb_Radio.SelectedItem != null)
                            && (this.cb_Option.SelectedItem != null)
                            && !this.VehicleLabel.Content.ToString().Contains(SelectUnavailable1)
                            && !this.cb_Make.SelectedValue.ToString().Contains(SelectValue)
                            && !this.cb_Model.SelectedValue.ToString().Contains(SelectValue)
                            && !this.cb_Year.SelectedValue.ToString().Contains(SelectValue)
                            && !this.cb_Radio.SelectedValue.ToString().Contains(SelectValue)
                            && !this.cb_Option.SelectedValue.ToString().Contains(SelectValue))
                            || ((this.cb_RadioReplacementPart.SelectedItem != null)
                            && !this.cb_RadioReplacementPart.SelectedValue.ToString().Contains(SelectValue)
                            && (this.cb_Radio.SelectedItem != null)
                            && !this.cb_Radio.SelectedValue.ToString().Contains(SelectValue)))
                {
                    // Only the Next button gets its opacity set here, while Back keeps whatever
                    // opacity it already had.
                    this.btnSWMappingNext.IsEnabled = true;
                    this.btnSWMappingBack.IsEnabled = true;
                    this.btnSWMappingNext.Opacity = 1.0;
                    this.btnSWMappingNext.Visibility = System.Windows.Visibility.Visible;
                    this.btnSWMappingBack.Visibility = System.Windows.Visibility.Visible;
                    this.SaveConfigFileButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    this.SaveConfigFileButton.Margin = new System.Windows.Thickness(0, 0, 0, 10);
                    // With a complete selection the send button is disabled and hidden, and the
                    // save button is centred with a bottom margin of 10. This overrides the
                    // connection-based state set at the top of the method.
                    this.SendToCPButton.IsEnabled = false;
                    this.SendToCPButton.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    // With an incomplete selection, the send button is shown, enabled while the
                    // module is connected, and the save button moves to the left.
                    this.btnSWMappingNext.IsEnabled = false;
                    this.btnSWMappingBack.IsEnabled = false;
                    this.btnSWMappingNext.Visibility = System.Windows.Visibility.Hidden;
                    this.btnSWMappingBack.Visibility = System.Windows.Visibility.Hidden;
                    this.SaveConfigFileButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    this.SaveConfigFileButton.Margin = new System.Windows.Thickness(73, 0, 0, 7);
                    // The send button's enabled state follows the connection at this moment, not
                    // the result of the earlier checks.
                    this.SendToCPButton.IsEnabled = this.SwiCpx.isConnected();
                    this.SendToCPButton.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception _Exception)
            {
                // Any failure from a device read, a download, JSON parsing, a cast or a control
                // lookup lands here. The user is shown the localized remap-table error before the
                // details are logged.
                ControlPro.CustomMsg1.Show1(((string)(System.Windows.Application.Current.Resources["Error_FailedRemappedTable"])), ((string)(System.Windows.Application.Current.Resources["txt_OK"])), this);
                this.WriteToLog(("Fail to map table in MappingScreenTrigger" + _Exception.ToString()));
                System.Console.WriteLine(_Exception.Message);
                // After the error, the method leaves the mapping screen for the
                // create-configuration screen.
                this.ShowCreateConfigure();
            }

            // This line sits after the try/catch rather than in a finally block, so it runs after
            // a normal finish and after the catch block completes.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
    }
}
