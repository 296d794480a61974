/*
 * Fills the remapping screen's combo boxes from a controller's button mapping. ShowMappingTable
 * pulls the radio function list and the generated car-to-radio mapping from the web service, then
 * reads the remap and press-status tables from the controller firmware through SwiCpx. If the
 * firmware table's header slot is blank, it uses remapping data from the web instead. Each
 * resolved entry sets SelectedIndex i on the combo box that MappingFunc2 returns for the matched
 * button. The two ShowDefaultMappingTable2 variants instead walk string arrays and select combo
 * items for whichever of the sixteen configure5 buttons has matching text, and every method
 * catches its own failures, shows a message and logs them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using ControlPro;
using System.Management;


using System.Web;

namespace ControlPro // for use with Control Pro controller
{
    public partial class MainWindow
    {
        #region GetMappingTable
        /// <summary>
        /// Both dip strings and the fields radiomake1, radiomake2 and AppLanguage are concatenated
        /// straight into query strings. Each download is a blocking call on the calling thread, and
        /// the method also writes to WPF controls, so it runs where those controls are accessible.
        /// </summary>
        private void ShowMappingTable(string dipCar, string dipRadio)
        {
            // Network, JSON, cast and firmware failures all end in the single catch below, so
            // combo boxes already set before a failure keep their new values.
            try
            {
                // The probe uses the same mappingtable URL as the second download below. If it
                // reports failure, the method returns quietly, with no message and no combo box
                // changed.
                if (!CheckForInternetConnection(globalWebPage + @"mappingtable&cardipset=" + dipCar + "&radiodipset=" + dipRadio + "&radio=" + radiomake1 + "&language=" + AppLanguage))
                    return;

                //'Get all radio functions data from the website
                string funcData;
                // The radio function list is requested with radiomake2, while the probe and the
                // mapping table use radiomake1.
                using (WebClient webClient = new WebClient())
                    funcData = webClient.DownloadString(globalWebPage + @"radiofunctions&radiodipset=" + dipRadio + "&radio=" + radiomake2 + "&language=" + AppLanguage);

                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                // Indexing by key later relies on the JSON keys "radio functions" and "mapping"
                // being present. A missing key throws KeyNotFoundException, which the catch
                // reports as a failed map.
                var dictionary = jsSerializer.Deserialize<Dictionary<string, dynamic>>(funcData);

                // Order matters here: a firmware or web index n (1 to 15) names the function at
                // position n-1 of this list.
                ArrayList FullRadioFuncList = (ArrayList)dictionary["radio functions"];

                // Get System Generated Mapping
                string funcData_;
                using (WebClient webClient_ = new WebClient())
                    funcData_ = webClient_.DownloadString(globalWebPage + @"mappingtable&cardipset=" + dipCar + "&radiodipset=" + dipRadio + "&radio=" + radiomake1 + "&language=" + AppLanguage);

                JavaScriptSerializer jsSerializer_ = new JavaScriptSerializer();
                var dictionary_ = jsSerializer_.Deserialize<Dictionary<string, dynamic>>(funcData_);

                // The car and radio lists are parallel: position k in SystemGenData holds the
                // radio function or code paired with the car button named at position k of
                // SystemGenFuncs.
                ArrayList SystemGenFuncs = (ArrayList)dictionary_["mapping"]["car"];
                ArrayList SystemGenData = (ArrayList)dictionary_["mapping"]["radio"];

                // Serialized String Presentation
                string[] system_gen = (string[])SystemGenFuncs.ToArray(typeof(string));
                // ToArray(typeof(string)) throws if any element is not a string, for example a
                // JSON number, and that ends in the catch.
                string[] system_gen_data = (string[])SystemGenData.ToArray(typeof(string));
                string[] fullRadioFuncs = FullRadioFuncList.ToArray(typeof(string)) as string[];

                // Sixteen slots per table: slot 0 is a header tested below, and slots 1 to 15 each
                // carry one entry, which is why both loops start at 1.
                byte[] radio_button_indices = new byte[16];
                byte[] altered_press_status = new byte[16];

                // Get User Configured Radio Indices from SWI Firmware
                SwiCpx.StartBackgroundWorkerThread();
                // Fills both arrays in place. If the call leaves them untouched they stay all
                // zero, and the header test then treats slot 0 as 0x00 and takes the web branch.
                SwiCpx.AMS_getRemapTable(ref radio_button_indices, ref altered_press_status); // Get Updated Radio Table Index from Firmware

                // Serialized Index Presentation
                if (radio_button_indices[0] != 0xff && altered_press_status[0] != 0xff && radio_button_indices[0] != 0x00 && altered_press_status[0] != 0x00)
                {
                    // Reached only when slot 0 of both firmware tables is neither 0x00 nor 0xFF.
                    // Each slot i then says which radio function button i should show, and the
                    // matching combo box receives SelectedIndex i, so the slot number itself is
                    // the selection.
                    for (int i = 1; i < 16; i++)
                    {
                        // Values 0x01 to 0x0F are one-based indices into fullRadioFuncs. Example:
                        // slot 3 holding 0x05 looks up fullRadioFuncs[4]; if that name sits at
                        // position 2 of system_gen_data, the car button named system_gen[2] gets
                        // its combo box set to index 3. Values outside this range and 0x90 to
                        // 0x9F, such as 0x00 or 0x20, are skipped.
                        if (radio_button_indices[i] < 0x10 && radio_button_indices[i] > 0x00)
                        {
                            int user_index_match = 0;
                            // A function that has no entry in the generated mapping is skipped,
                            // leaving that combo box as it was. fullRadioFuncs needs at least as
                            // many entries as the highest index read, or the lookup throws and the
                            // catch ends the whole fill.
                            if (system_gen_data.Contains(fullRadioFuncs[radio_button_indices[i] - 1]))  // Controller's Radio Button Index is subset of the db's stored Radio Buttons
                            {
                                // FindIndex returns the first match, so when a radio function
                                // appears twice in system_gen_data, only the earlier car button is
                                // used.
                                user_index_match = Array.FindIndex(system_gen_data, x => x == (fullRadioFuncs[radio_button_indices[i] - 1])); // Return index if the serialized string contains the same string
                                var user_config_str = system_gen[user_index_match];
                                Button[] textBoxes = { configure5Button2, configure5Button3, configure5Button4, configure5Button5, configure5Button6, configure5Button7, configure5Button8, configure5Button9, configure5Button10, configure5Button11, configure5Button12, configure5Button13, configure5Button14, configure5Button15, configure5Button16, configure5Button17 };
                                // CheckBtnText picks, from the sixteen configure5 buttons, the one
                                // matching the car button string; in this branch its result is
                                // passed straight to MappingFunc2.
                                var btn_str = CheckBtnText(user_config_str, textBoxes); // Get The correct button based on button string

                                // Only press status 0x00 or 0x01 is applied, and any other status
                                // leaves the combo box alone. The status is also handed to
                                // MappingFunc2, which returns the combo box whose SelectedIndex is
                                // set.
                                if (altered_press_status[i] == 0x01 || altered_press_status[i] == 0x00) // Set index if TP is normal or turbo only
                                    MappingFunc2(btn_str, altered_press_status[i]).SelectedIndex = (i);
                            }
                        }
                        else if (radio_button_indices[i] >= 0x90 && radio_button_indices[i] <= 0x9F)
                        {
                            int system_gen_no_data = 0;
                            // Values 0x90 to 0x9F are matched by their decimal text, not used as
                            // indices. For example, 0x92 becomes "146", which must appear
                            // literally in system_gen_data for its paired car button to be found.
                            if (system_gen_data.Contains(radio_button_indices[i].ToString()))
                            {
                                system_gen_no_data = Array.FindIndex(system_gen_data, x => x == (radio_button_indices[i].ToString())); // Return index if the serialized string contains the same string
                                var system_gen_str = system_gen[system_gen_no_data];
                                Button[] textBoxes = { configure5Button2, configure5Button3, configure5Button4, configure5Button5, configure5Button6, configure5Button7, configure5Button8, configure5Button9, configure5Button10, configure5Button11, configure5Button12, configure5Button13, configure5Button14, configure5Button15, configure5Button16, configure5Button17 };
                                var btn_str = CheckBtnText(system_gen_str, textBoxes);  // Get text box based on serialized button string

                                // Same status filter as the index branch: only 0x00 and 0x01 reach
                                // a combo box.
                                if (altered_press_status[i] == 0x01 || altered_press_status[i] == 0x00)
                                    MappingFunc2(btn_str, altered_press_status[i]).SelectedIndex = (i);  // Map it to the combobox
                            }
                        }
                    }
                }
                else
                {
                    //'webTable1' stores the remapping data received from the PHP website
                    byte[] webTable1 = new byte[16];

                    //'webTable2' stores the press status data (turbo) received from the PHP website
                    //'1=normal press, 0=turbo
                    byte[] webTable2 = new byte[16];

                    //'Get remapping and press status data from the website
                    RemappingFromWeb(dipCar, dipRadio, ref webTable1, ref webTable2);

                    // Fallback when slot 0 of either firmware table is 0x00 or 0xFF: both tables
                    // come from RemappingFromWeb instead. Only the 0x01 to 0x0F index form is
                    // handled in this loop, so web entries in the 0x90 to 0x9F range change
                    // nothing.
                    for (int i = 1; i < 16; i++)
                    {
                        if (webTable1[i] < 0x10 && webTable1[i] > 0x00)
                        {
                            int user_index_match = 0;
                            // Same lookup as the firmware branch: index n selects
                            // fullRadioFuncs[n-1], whose first position in system_gen_data names
                            // the car button.
                            if (system_gen_data.Contains(fullRadioFuncs[webTable1[i] - 1]))
                            {
                                user_index_match = Array.FindIndex(system_gen_data, x => x == (fullRadioFuncs[webTable1[i] - 1])); // Return index if the serialized string contains the same string
                                var user_config_str = system_gen[user_index_match];
                                Button[] textBoxes = { configure5Button2, configure5Button3, configure5Button4, configure5Button5, configure5Button6, configure5Button7, configure5Button8, configure5Button9, configure5Button10, configure5Button11, configure5Button12, configure5Button13, configure5Button14, configure5Button15, configure5Button16, configure5Button17 };
                                var btn_str = CheckBtnText(user_config_str, textBoxes); // Get The correct button based on button string

                                // Following the comment above, 1 is a normal press and 0 is turbo;
                                // both are applied, and any other status value is skipped.
                                if (webTable2[i] == 0x01 || webTable2[i] == 0x00)
                                {
                                    // When CheckBtnText yields null, the entry is skipped here
                                    // instead of being passed to MappingFunc2.
                                    if (btn_str != null)
                                        MappingFunc2(btn_str, webTable2[i]).SelectedIndex = (i);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure shows one generic message, with the OK caption read from the
                // application resources, and then logs the full exception text.
                CustomMsg1.Show1("Fail to map table.", (string)Application.Current.Resources["txt_OK"], this);
                WriteToLog("Fail to map table."+ex.ToString());
                Console.WriteLine(ex.Message);
            }
        }
        #region ShowDefaultMappingTable
        /// <summary>
        /// Walks a1 and a2 as parallel arrays from index 1, leaving index 0 unread. Whenever a1[j]
        /// equals a button's text after ShiftLeft2PositionString, that button's combo box gets
        /// a2[j]. a2 must be at least as long as a1, or the indexing throws and the catch reports a
        /// failure.
        /// </summary>
        private void ShowDefaultMappingTable2(string[] a1, string[] a2)
        {
            try
            {
                #region ShowCustomReMappingTable
                // Each pass checks all sixteen buttons, so an a1 value matching several button
                // texts sets several combo boxes, and a later j that matches the same button
                // overwrites an earlier choice.
                for (int j = 1; j < a1.Length; j++)
                {
                    // Buttons pair with odd-numbered combo boxes: configure5ButtonN drives
                    // configure5ComboBox(2N-3). For example, Button2 drives ComboBox1, Button3
                    // drives ComboBox3, and Button17 drives ComboBox31.
                    if (ShiftLeft2PositionString(configure5Button2.Content.ToString()) == a1[j])
                    {
                        // A null a2[j], or one whose first character is "1", resets the combo box
                        // to index 0. Any other value is selected by value through SelectedItem.
                        // An empty a2[j] makes Substring throw, which the catch reports.
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox1.SelectedIndex = (0);
                        else
                        {
                            configure5ComboBox1.SelectedItem = a2[j];
                        }
                    }
                    if (ShiftLeft2PositionString(configure5Button3.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox3.SelectedIndex = (0);
                        else
                            configure5ComboBox3.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button4.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox5.SelectedIndex = (0);
                        else
                            configure5ComboBox5.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button5.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox7.SelectedIndex = (0);
                        else
                            configure5ComboBox7.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button6.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox9.SelectedIndex = (0);
                        else
                            configure5ComboBox9.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button7.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox11.SelectedIndex = (0);
                        else
                            configure5ComboBox11.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button8.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox13.SelectedIndex = (0);
                        else
                            configure5ComboBox13.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button9.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox15.SelectedIndex = (0);
                        else
                            configure5ComboBox15.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button10.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox17.SelectedIndex = (0);
                        else
                            configure5ComboBox17.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button11.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox19.SelectedIndex = (0);
                        else
                            configure5ComboBox19.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button12.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox21.SelectedIndex = (0);
                        else
                            configure5ComboBox21.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button13.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox23.SelectedIndex = (0);
                        else
                            configure5ComboBox23.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button14.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox25.SelectedIndex = (0);
                        else
                            configure5ComboBox25.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button15.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox27.SelectedIndex = (0);
                        else
                            configure5ComboBox27.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button16.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox29.SelectedIndex = (0);
                        else
                            configure5ComboBox29.SelectedItem = a2[j];
                    }
                    // Last pair in the sequence, Button17 to ComboBox31, following the same
                    // match-then-select rule as Button2.
                    if (ShiftLeft2PositionString(configure5Button17.Content.ToString()) == a1[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox31.SelectedIndex = (0);
                        else
                            configure5ComboBox31.SelectedItem = a2[j];
                    }


                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Uses the same user message as ShowMappingTable; only the log entry names this
                // method.
                CustomMsg1.Show1("Fail to map table.", (string)Application.Current.Resources["txt_OK"], this);
                WriteToLog("Fail to map table in ShowDefaultMappingTable2" + ex.ToString());
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Matches and selects using a2 alone. Each a2[j] is compared with the shifted button text.
        /// On a match, the combo box is set to index 0 when the value starts with "1", and
        /// otherwise to that same string through SelectedItem.
        /// </summary>
        private void ShowDefaultMappingTable2_altered(string[] a1, string[] a2)
        {
            try
            {
                #region ShowCustomReMappingTable
                // Index 0 of a2 is skipped, as in the other variant, and the loop bound comes from
                // a2 itself.
                for (int j = 1; j < a2.Length; j++)
                {
                    // A match requires a2[j] to equal the shifted button text, so any item
                    // selected below is that same text.
                    if (ShiftLeft2PositionString(configure5Button2.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox1.SelectedIndex = (0);
                        else
                        {
                            configure5ComboBox1.SelectedItem = a2[j];
                        }
                    }
                    if (ShiftLeft2PositionString(configure5Button3.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox3.SelectedIndex = (0);
                        else
                            configure5ComboBox3.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button4.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox5.SelectedIndex = (0);
                        else
                            configure5ComboBox5.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button5.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox7.SelectedIndex = (0);
                        else
                            configure5ComboBox7.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button6.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox9.SelectedIndex = (0);
                        else
                            configure5ComboBox9.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button7.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox11.SelectedIndex = (0);
                        else
                            configure5ComboBox11.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button8.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox13.SelectedIndex = (0);
                        else
                            configure5ComboBox13.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button9.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox15.SelectedIndex = (0);
                        else
                            configure5ComboBox15.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button10.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox17.SelectedIndex = (0);
                        else
                            configure5ComboBox17.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button11.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox19.SelectedIndex = (0);
                        else
                            configure5ComboBox19.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button12.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox21.SelectedIndex = (0);
                        else
                            configure5ComboBox21.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button13.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox23.SelectedIndex = (0);
                        else
                            configure5ComboBox23.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button14.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox25.SelectedIndex = (0);
                        else
                            configure5ComboBox25.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button15.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox27.SelectedIndex = (0);
                        else
                            configure5ComboBox27.SelectedItem = a2[j];
                    }
                    if (ShiftLeft2PositionString(configure5Button16.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox29.SelectedIndex = (0);
                        else
                            configure5ComboBox29.SelectedItem = a2[j];
                    }
                    // Button17 pairs with ComboBox31 here too, keeping the 2N-3 pairing used by
                    // ShowDefaultMappingTable2.
                    if (ShiftLeft2PositionString(configure5Button17.Content.ToString()) == a2[j])
                    {
                        if (a2[j] == null || a2[j].Substring(0, 1) == "1")
                            configure5ComboBox31.SelectedIndex = (0);
                        else
                            configure5ComboBox31.SelectedItem = a2[j];
                    }


                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The log text is identical to the other variant's, so log entries alone do not
                // tell the two methods apart.
                CustomMsg1.Show1("Fail to map table.", (string)Application.Current.Resources["txt_OK"], this);
                WriteToLog("Fail to map table in ShowDefaultMappingTable2" + ex.ToString());
                Console.WriteLine(ex.Message);
            }
        }
        #endregion
        #endregion
    }
}
