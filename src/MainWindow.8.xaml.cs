/*
 * Drives a chain of vehicle combo boxes, Make, Model, Year, an extra Mark level only when
 * isDordevia is set, and Option, each filled by filtering the "cars" records in the webCarData
 * JSON string on the choices made above it. A user pick in one box goes through
 * selectionChange_VehConfigDropDown, which loads the box directly below and disables those further
 * down, so the levels have to be chosen in order. cb_Radio_Load downloads both the car and the
 * radio JSON into the shared webCarData and webRadioData fields and fills the radio list. The Next
 * button checks that the needed boxes hold real choices, copies them into the *1 fields for
 * display and into ampersand-escaped *2 fields for web service query strings, which getPartname
 * also reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using System.Management;
using System.Web.Script.Serialization;
using SwiProLib;


namespace ControlPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    
    /// This window  allows you to choose a language, connect your vehicle to download the data
    /// used in building a progamming plan, and  connect the device to the computer.
    /// </summary>
    public partial class MainWindow : Window
    {
        private void cb_Year_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            
            // Only acts while the drop-down list is open, so only a user pick moves the chain on;
            // the resets the loaders make by setting ItemsSource and SelectedIndex happen with the
            // list closed and do not trigger the chain again.
            if (cb_Year.IsDropDownOpen)
            {
                selectionChange_VehConfigDropDown("cb_Year");
            }
        }








        /// <summary>
        /// Option is the last level; its case in the dispatcher does nothing, and the guard keeps
        /// it in line with the other boxes.
        /// </summary>
        private void cb_Option_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            if (cb_Option.IsDropDownOpen)
            {
                selectionChange_VehConfigDropDown("cb_Option");
            }
        }

        /// <summary>
        /// A mark pick loads the options filtered on make, model, year and mark.
        /// </summary>
        private void cb_Mark_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            
            
            if (cb_Mark.IsDropDownOpen)
            {
                selectionChange_VehConfigDropDown("cb_Mark");
            }
        }

        /// <summary>
        /// Resets every deeper box to a one-item placeholder list before loading models, so a
        /// model, year, mark or option left from an earlier make cannot survive a make change.
        /// </summary>
        private void cb_Make_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            
            if (cb_Make.IsDropDownOpen)
            {
                List<string> comboList = new List<string>();

                //set options to not_select
                comboList.Clear();
                comboList.Add((string)Application.Current.Resources["txt_Model"]);
                cb_Model.ItemsSource = comboList;
                cb_Model.SelectedIndex = 0;

                // A fresh list is built for each box, so no two boxes are bound to the same
                // collection object.
                comboList = new List<string>();
                comboList.Add((string)Application.Current.Resources["txt_Year"]);
                cb_Year.ItemsSource = comboList;
                cb_Year.SelectedIndex = 0;

                comboList = new List<string>();
                comboList.Add((string)Application.Current.Resources["txt_Mark"]);
                cb_Mark.ItemsSource = comboList;
                cb_Mark.SelectedIndex = 0;

                comboList = new List<string>();
                comboList.Add((string)Application.Current.Resources["txt_Option"]);
                cb_Option.ItemsSource = comboList;
                cb_Option.SelectedIndex = 0;

                //lock comboboxes that are deeper
                cb_Model.IsEnabled = cb_Year.IsEnabled = cb_Mark.IsEnabled = cb_Option.IsEnabled = false;

                // cb_Model_Load re-enables Model only when a real make (index above 0) is
                // selected; picking the Make placeholder leaves all four deeper boxes locked on
                // their placeholders.
                selectionChange_VehConfigDropDown("cb_Make");
            }
        }


        /// <summary>
        /// Dispatches on the name string of the box that changed; each case loads the level
        /// directly below it and locks the levels under that. "cb_Option" and unknown names do
        /// nothing.
        /// </summary>
        private void selectionChange_VehConfigDropDown(string button)
        {
            switch (button)
            {
                case "cb_RadioReplacementPart":
                    string value = this.cb_RadioReplacementPart.SelectedValue.ToString();
                    // A value counts as no part chosen when it is empty or contains the None text
                    // or the select placeholder; the vehicle boxes are then unlocked and the makes
                    // reloaded so the vehicle is picked by hand.
                    if (value == "" || value.Contains((string)Application.Current.Resources["txt_None"]) || value.Contains((string)Application.Current.Resources["txt_SelectRadioReplacement"]))
                    {
                        cb_Option.IsEnabled = true;
                        cb_Make.IsEnabled = cb_Year.IsEnabled = cb_Mark.IsEnabled = cb_Model.IsEnabled = true;

                        cb_Make_Load();
                    }
                    else
                    {
                        // A real part was chosen: every vehicle box goes back to its index 0
                        // placeholder and is locked.
                        cb_Make.SelectedIndex = cb_Model.SelectedIndex = cb_Year.SelectedIndex = cb_Mark.SelectedIndex = cb_Option.SelectedIndex = 0;
                        cb_Option.IsEnabled = cb_Make.IsEnabled = cb_Year.IsEnabled = cb_Mark.IsEnabled = cb_Model.IsEnabled = false;
                    }
                    break;

                case "cb_Make":
                    cb_Model_Load();  //update Model dropdown
                    //lock comboboxes that are deeper in the structure
                    cb_Year.IsEnabled = cb_Mark.IsEnabled = cb_Option.IsEnabled = false;

                    break;

                case "cb_Model":
                    cb_Year_Load();
                    //lock comboboxes that are deeper in the structure
                    cb_Mark.IsEnabled = cb_Option.IsEnabled = false;
                    break;

                case "cb_Year":
                    // Only Dordevia has a mark level between year and option. Elsewhere options
                    // follow directly from the year.
                    if (isDordevia)
                    {
                        cb_Option.IsEnabled = false;
                        // In the Dordevia flow the options wait for a mark; cb_Mark_Load itself
                        // goes on to load the options when there is one mark or none.
                        cb_Mark_Load();
                    }
                    else
                    {
                        cb_Option_Load();
                    }
                    break;
                case "cb_Mark":
                    cb_Option_Load();
                    break;
                case "cb_Option":
                    break;
                default:
                    break;
            }
        }

        #region /* Load All Model Names of car based on webCarData in JSON format */
        /// <summary>
        /// Fills Model with the distinct models of the selected make, sorted, behind the txt_Model
        /// placeholder at index 0.
        /// </summary>
        private void cb_Model_Load()
        {
            List<string> comboList = new List<string>();
            try
            {
                if ((cb_Make.SelectedItem == null) || (cb_Make.SelectedIndex == 0))
                {
                    // Returning inside the try skips the assignment at the end, so the Model box
                    // keeps the list it had, normally the placeholder set by the Make handler.
                    return;
                }

                // With no car data the empty list is still assigned at the end, leaving Model with
                // no items.
                if (webCarData != null)
                {
                    cb_Model.ItemsSource = null;

                    cb_Model.IsEnabled = true;

                    var serializer = new JavaScriptSerializer();

                    // Expects an object whose "cars" key holds a list of records with string
                    // values; a missing "cars" key or a record without "make" or "model" throws
                    // and ends in the catch.
                    var jsondata = serializer.Deserialize<Dictionary<string, List<Dictionary<string, string>>>>(webCarData);

                    List<Dictionary<string, string>> acc = jsondata["cars"];

                    foreach (Dictionary<string, string> dict in acc)
                    {
                        string make = cb_Make.SelectedItem.ToString();

                        if (dict["make"] == make)
                        {
                            // The Contains check keeps each model once, e.g. three records of one
                            // model for different years add it a single time.
                            if (!comboList.Contains(dict["model"]))
                                comboList.Add(dict["model"]);
                        }

                    }

                    comboList.Sort();

                    comboList.Insert(0, (string)Application.Current.Resources["txt_Model"]);
                  
                }
            }
            catch (Exception)
            {
                // Any failure, malformed JSON included, leaves the box with the single
                // txt_NoOption entry and shows the server warning.
                comboList = new List<string>() { (string)Application.Current.Resources["txt_NoOption"] };
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_ServerNotAvailable"], (string)Application.Current.Resources["txt_OK"], this);
            }
            cb_Model.ItemsSource = comboList;
            cb_Model.SelectedIndex = 0;
        }
        #endregion

        #region /* Load All Year of car based on webCarData in JSON format */
        /// <summary>
        /// Fills Year with the distinct years for the selected make and model, newest first, behind
        /// the txt_Year placeholder.
        /// </summary>
        private void cb_Year_Load()
        {
            List<string> comboList = new List<string>();
            try
            {
                if ((cb_Make.SelectedItem == null) || (cb_Model.SelectedItem == null) || (cb_Make.SelectedIndex == 0) || (cb_Model.SelectedIndex == 0))
                {
                    // As in cb_Model_Load, returning here skips the assignment below and leaves
                    // the Year box as it was.
                    return;
                }

                if (webCarData != null)
                {
                    cb_Year.ItemsSource = null;

                    cb_Year.IsEnabled = true;

                    var serializer = new JavaScriptSerializer();

                    var jsondata = serializer.Deserialize<Dictionary<string, List<Dictionary<string, string>>>>(webCarData);
                    List<Dictionary<string, string>> acc = jsondata["cars"];

                    #region /* This region is few lines of  codes to find the year of the car and collect it in string list */
                    foreach (Dictionary<string, string> dict in acc)
                    {
                        string self = cb_Model.SelectedItem.ToString();
                        string make = cb_Make.SelectedItem.ToString();
                        if (dict["make"] == make && dict["model"] == self)
                        {
                            if (!comboList.Contains(dict["year"]))
                                comboList.Add(dict["year"]);
                        }

                    }
                    #endregion

                    #region /* This region is coded to put the year in descending order */
                    // Sorts as text in descending order, e.g. "2019", "2021", "2020" become
                    // "2021", "2020", "2019"; years of equal length therefore come out in numeric
                    // order.
                    comboList = comboList.OrderByDescending(x => x).ToList();
                    // The placeholder is inserted after sorting so it stays at index 0.
                    comboList.Insert(0, (string)Application.Current.Resources["txt_Year"]);
                    #endregion

                }
            }
            catch (Exception)
            {
                comboList = new List<string>() { (string)Application.Current.Resources["txt_NoOption"] };
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_ServerNotAvailable"], (string)Application.Current.Resources["txt_OK"], this);
            }

            cb_Year.ItemsSource = comboList;
            cb_Year.SelectedIndex = 0;
        }
        #endregion

        #region /* Load All Mark String of car based on webCarData in JSON format */
        /// <summary>
        /// Fills Mark with the distinct marks for make, model and year. The list is declared and
        /// assigned inside the try, so after an error the Mark box keeps its previous list and only
        /// the warning shows.
        /// </summary>
        private void cb_Mark_Load()
        {
            
            
            try
            {
                // The mark level exists only for Dordevia.
                if (!isDordevia)
                { return; }

                if ((cb_Make.SelectedItem == null) || (cb_Model.SelectedItem == null) || (cb_Year.SelectedItem == null) || (cb_Make.SelectedIndex == 0) || (cb_Model.SelectedIndex == 0) || (cb_Year.SelectedIndex == 0))
                {
                    return;
                }

                if (webCarData != null)
                {
                    cb_Mark.ItemsSource = null;

                    cb_Mark.IsEnabled = true;

                    var serializer = new JavaScriptSerializer();

                    var jsondata = serializer.Deserialize<Dictionary<string, List<Dictionary<string, string>>>>(webCarData);

                    List<Dictionary<string, string>> acc = jsondata["cars"];
                    List<string> comboList = new List<string>();

                    foreach (Dictionary<string, string> dict in acc)
                    {
                        string year = cb_Year.SelectedItem.ToString();
                        string self = cb_Model.SelectedItem.ToString();
                        string make = cb_Make.SelectedItem.ToString();
                        if (dict["model"] == self && dict["make"] == make && dict["year"] == year)
                        {
                            if (!comboList.Contains(dict["mark"]))
                                comboList.Add(dict["mark"]);
                        }
                    }

                    // Two or more marks get the placeholder first and the user must choose. No
                    // marks give a single not-applicable entry and one mark stays selected at
                    // index 0; in both of these cases the box is locked.
                    if (comboList.Count > 1)
                    {
                        comboList.Insert(0, (string)Application.Current.Resources["txt_Mark"]);
                    }
                    else if (comboList.Count == 0)
                    {
                        comboList.Add((string)Application.Current.Resources["txt_NotApplicable"]);
                        cb_Mark.IsEnabled = false;
                    }
                    else if (comboList.Count == 1)
                        cb_Mark.IsEnabled = false;

                    cb_Mark.ItemsSource = comboList;
                    cb_Mark.SelectedIndex = 0;
                    // With one mark or none there is nothing to pick, so options load at once
                    // instead of waiting for a Mark selection, e.g. a single mark "X" gives the
                    // locked list ["X"] and options filtered on "X".
                    if (comboList.Count <= 1)
                        cb_Option_Load();
                }
            }
            catch (Exception)
            {
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_ServerNotAvailable"], (string)Application.Current.Resources["txt_OK"], this);
            }
        }

        #endregion

        #region /* Load All Option string of car based on webCarData in JSON format */
        /// <summary>
        /// Fills Option with the distinct options for make, model and year, and in the Dordevia
        /// flow also the mark.
        /// </summary>
        private void cb_Option_Load()
        {
            List<string> comboList = new List<string>();
            try
            {
                //check if app is running in Dordevia and mark is visible
                if (isDordevia)
                {
                    // A mark at index 0 stops loading only when its lowercased text contains the
                    // txt_Mark text, so a single real mark or the not-applicable entry at index 0
                    // lets loading go on.
                    if ((cb_Make.SelectedItem == null) || (cb_Model.SelectedItem == null) || (cb_Year.SelectedItem == null) || (cb_Mark.SelectedItem == null) ||
                        (cb_Make.SelectedIndex == 0) || cb_Model.SelectedIndex == 0 || cb_Year.SelectedIndex == 0 || (cb_Mark.SelectedIndex == 0 && cb_Mark.SelectedValue.ToString().ToLower().Contains((string)Application.Current.Resources["txt_Mark"])))
                    {
                        return;
                    }
                }
                else
                {
                    if ((cb_Make.SelectedItem == null) || (cb_Model.SelectedItem == null) || (cb_Year.SelectedItem == null) ||
                        (cb_Make.SelectedIndex == 0) || (cb_Model.SelectedIndex == 0) || (cb_Year.SelectedIndex == 0))
                    {
                        return;
                    }
                }

                // With no car data the empty list is assigned at the end and Option shows no
                // items.
                if (webCarData != null)
                {
                    cb_Option.ItemsSource = null;

                    cb_Option.IsEnabled = true;

                    var serializer = new JavaScriptSerializer();
                    var jsondata = serializer.Deserialize<Dictionary<string, List<Dictionary<string, string>>>>(webCarData);

                    List<Dictionary<string, string>> acc = jsondata["cars"];

                    string year = cb_Year.SelectedItem.ToString();
                    string self = cb_Model.SelectedItem.ToString();
                    string make = cb_Make.SelectedItem.ToString();
                    // The mark is read in both flows but compared only in the Dordevia branch.
                    string mark = cb_Mark.SelectedItem.ToString();

                    foreach (Dictionary<string, string> dict in acc)
                    {
                        if (isDordevia)
                        {
                            // The && chain short-circuits, so a record's "mark" key is read only
                            // after its model and make match.
                            if (dict["model"] == self && dict["make"] == make && dict["mark"] == mark && dict["year"] == year)
                            {
                                if (!comboList.Contains(dict["option"]))
                                    comboList.Add(dict["option"]);
                            }
                        }
                        else
                        {
                            if (dict["model"] == self && dict["make"] == make && dict["year"] == year)
                            {
                                if (!comboList.Contains(dict["option"]))
                                    comboList.Add(dict["option"]);
                            }
                        }
                    }

                    // With two or more options the user chooses from behind the txt_Option
                    // placeholder. Otherwise the box is locked and txt_NoOption appended: one
                    // option "C" gives ["C", txt_NoOption] with "C" selected, none gives
                    // txt_NoOption alone.
                    if (comboList.Count > 1)
                        comboList.Insert(0, (string)Application.Current.Resources["txt_Option"]);
                    else
                    {
                        cb_Option.IsEnabled = false;
                        comboList.Add((string)Application.Current.Resources["txt_NoOption"]);
                    }
                }
            }
            catch (Exception)
            {
                comboList = new List<string>() { (string)Application.Current.Resources["txt_NoOption"] };
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_ServerNotAvailable"], (string)Application.Current.Resources["txt_OK"], this);
            }
            cb_Option.ItemsSource = comboList;
            cb_Option.SelectedIndex = 0;
        }
        #endregion

        #region Radio list: download car and radio data from the web service and fill the cb_Radio combo box
        /// <summary>
        /// Downloads the car and radio JSON only while webRadioData is null and the radios endpoint
        /// passes the connection check, then lists the radio names.
        /// </summary>
        private void cb_Radio_Load()
        {
            try
            {
                if ((webRadioData == null) && (CheckForInternetConnection(globalWebPage + "radios")))
                {
                    
                    //Instantiate a new WebClient
                    using (WebClient Client = new WebClient())
                    {
                        // The car data fetched here is the webCarData that the Model, Year, Mark
                        // and Option loaders parse. If the radio download then throws, webCarData
                        // is already set but webRadioData stays null, so a later call downloads
                        // both again.
                        webCarData = Client.DownloadString(globalWebPage + "cars&language=" + AppLanguage);
                        webRadioData = Client.DownloadString(globalWebPage + "radios&language=" + AppLanguage);
                    }
                }

                if (webRadioData != null)
                {
                    cb_Radio.ItemsSource = null;
                    var serializer = new JavaScriptSerializer();

                    var jsondata = serializer.Deserialize<Dictionary<string, dynamic>>(webRadioData);
                    // "radios" is a JSON object; only its keys, the radio names, are used.
                    List<string> comboList = Enumerable.ToList(jsondata["radios"].Keys);

                    comboList.Sort();

                    comboList.Insert(0, (string)Application.Current.Resources["txt_SelectRadio"]);
                    cb_Radio.ItemsSource = comboList;
                    cb_Radio.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {
                // If parsing fails after the box was cleared, cb_Radio is left with no items.
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_ServerNotAvailable"], (string)Application.Current.Resources["txt_OK"], this);
            }
        }
        #endregion

        #region /* This Event is Responsible for change the screen in Next button */
        /// <summary>
        /// Validates the choices, stores them for display and for query strings, then moves on
        /// according to deviceProgrammingMode.
        /// </summary>
        private void configure1Button1_Click(object sender, RoutedEventArgs e)
        {
            WriteToLog("Installation screen NEXT button is pressed.");

            if (!CheckForInternetConnection(globalWebPage + "dipset&year=" + year2 + "&make=" + make2 + "&model=" + model2 + "&radio=" + radiomake2 + "&mark=" + mark2 + "&option=" + option2))
            {
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_ServerNotAvailable"], (string)Application.Current.Resources["txt_OK"], this);
            }
            else
            {
                // Stays false unless every required box holds a real choice.
                bool go = false;

                // As on the vehicle screen, a box left on its placeholder (index 0, or the Option
                // text) is not filled out; the replacement-part route leaves the vehicle boxes on
                // their placeholders.
                if (isDordevia)
                {
                    // Dordevia also requires a mark.
                    if (cb_Mark.SelectedItem != null && cb_Make.SelectedIndex > 0 && cb_Model.SelectedIndex > 0 && cb_Year.SelectedIndex > 0 && cb_Radio.SelectedIndex > 0 && cb_Option.SelectedItem != null && cb_Option.SelectedItem.ToString() != (string)Application.Current.Resources["txt_Option"])
                        go = true;
                }
                else
                {
                    // Here useRadioPartConfig waives the make, model, year and option placeholder
                    // checks, but the radio must still be past its placeholder and every box must
                    // have a selected item.
                    if (cb_Make.SelectedItem != null && cb_Model.SelectedItem != null && cb_Year.SelectedItem != null && cb_Radio.SelectedIndex > 0 && cb_Option.SelectedItem != null
                        && (useRadioPartConfig || (cb_Make.SelectedIndex > 0 && cb_Model.SelectedIndex > 0 && cb_Year.SelectedIndex > 0 && cb_Option.SelectedItem.ToString() != (string)Application.Current.Resources["txt_Option"])))
                        go = true;
                }

                if (go)
                {
                    make1 = cb_Make.SelectedItem.ToString();
                    model1 = cb_Model.SelectedItem.ToString();
                    year1 = cb_Year.SelectedItem.ToString();
                    radiomake1 = cb_Radio.SelectedItem.ToString();
                    option1 = cb_Option.SelectedItem.ToString();
                    // Outside Dordevia mark1 is empty, so the mark parameter in later query
                    // strings is empty too.
                    mark1 = isDordevia ? cb_Mark.SelectedItem.ToString() : "";
                    // E.g. year "2020", make "A", model "B", option "C" give the txt_Vehicle text
                    // followed by ": 2020  A  B  C", with the mark placed before the option in the
                    // Dordevia flow.
                    string veh = (string)Application.Current.Resources["txt_Vehicle"] + ": " + year1 + "  " + make1 + "  " + model1;

                    if (isDordevia)
                        veh = veh + "  " + mark1;

                    veh = veh + "  " + option1;
                    DIPLabel1.Content = veh;
                    DIPLabel2.Content = radiomake1;

                    //sanitize for ampersand &
                    year2 = year1;
                    make2 = make1;
                    model2 = model1;
                    radiomake2 = radiomake1;
                    option2 = option1;
                    mark2 = mark1;

                    // A raw "&" would start a new query-string parameter, so each *2 copy has it
                    // replaced by a fixed marker string while the *1 value keeps it; e.g. make
                    // "A&B" is shown as is but sent with the marker between A and B.
                    if (year1.Contains("&"))
                    {
                        StringBuilder sb = new StringBuilder(year1);
                        sb.Replace("&", "0x3CE9");
                        year2 = sb.ToString();
                        sb.Clear();
                        sb = null;
                    }

                    if (make1.Contains("&"))
                    {
                        StringBuilder sb = new StringBuilder(make1);
                        sb.Replace("&", "0x3CE9");
                        make2 = sb.ToString();
                        sb.Clear();
                        sb = null;
                    }
                    if (model1.Contains("&"))
                    {
                        StringBuilder sb = new StringBuilder(model1);
                        sb.Replace("&", "0x3CE9");
                        model2 = sb.ToString();
                        sb.Clear();
                        sb = null;
                    }
                    if (mark1.Contains("&"))
                    {
                        StringBuilder sb = new StringBuilder(mark1);
                        sb.Replace("&", "0x3CE9");
                        mark2 = sb.ToString();
                        sb.Clear();
                        sb = null;
                    }
                    if (option1.Contains("&"))
                    {
                        StringBuilder sb = new StringBuilder(option1);
                        sb.Replace("&", "0x3CE9");
                        option2 = sb.ToString();
                        sb.Clear();
                        sb = null;
                    }
                    if (radiomake1.Contains("&"))
                    {
                        StringBuilder sb = new StringBuilder(radiomake1);
                        sb.Replace("&", "0x3CE9");
                        radiomake2 = sb.ToString();
                        sb.Clear();
                        sb = null;
                    }

                    // "DIPS" shows the switch settings. "Computer" asks for the device when it is
                    // not connected, and otherwise shows the completed page, whose Back returns
                    // to the wiring. Any other mode does nothing further.
                    if (deviceProgrammingMode == "DIPS")
                        ShowDipsPage();
                    else if (deviceProgrammingMode == "Computer")
                    {
                        if (!(SwiCpx.isConnected()))
                            CustomMsg1.Show1((string)Application.Current.Resources["Message_connectyourdevice"], (string)Application.Current.Resources["txt_OK"], this);
                        else
                        {
                            finalflag = "wiring";
                            CompletedProgramming.IsSelected = true;
                        }
                    }
                }
                else
                {
                    // Reached when go stayed false because a required box is empty or still on its
                    // placeholder.
                    CustomMsg1.Show1((string)Application.Current.Resources["Message_filloutallboxes"], (string)Application.Current.Resources["txt_OK"], this);
                }
            }
        }
        #endregion

        #region /* Download the part names for the selected car from the web service into a cp2parts object */
        /// <summary>
        /// Downloads the part names for the escaped *2 selection and deserializes them into
        /// cp2parts; returns the unfilled cp2parts built here when the connection check fails or
        /// the reply is blank.
        /// </summary>
        public cp2parts getPartname()
        {
            cp2parts parts = new cp2parts();
            
            try
            {
                string strReturn = "";
                
                if (CheckForInternetConnection(globalWebPage + "cp2uni_partnames"))
                {
                    // The *2 values are used so ampersands in names do not split the query; client
                    // and color are fixed.
                    string carURL = globalWebPage + "cp2uni_partnames&client=pc&color=blue&make=" + make2 + "&model=" + model2 + "&year=" + year2 + "&mark=" + mark2 + "&option=" + option2 + "&language=" + AppLanguage;
                   
                    //Instantiate a new WebClient
                    // Download the Web resource and save it into a string.
                    using (WebClient Client1 = new WebClient())
                        strReturn = Client1.DownloadString(carURL);
                }
                if (!string.IsNullOrWhiteSpace(strReturn))
                {


                    //Parsing the data
                    var json_serializer = new JavaScriptSerializer();

                   // JavaScriptSerializer fills cp2parts by matching JSON keys to its property
                   // names.
                   parts = (cp2parts)json_serializer.Deserialize(strReturn, typeof(cp2parts));

                }

              
            }
            catch (System.Net.WebException ex)
            {
                // Only web errors are handled here, with a warning and a log entry; a malformed
                // reply makes the deserializer throw out of this method to the caller.
                CustomMsg1.Show1((string)Application.Current.Resources["Warning_NoCP2CarDataFound"], (string)Application.Current.Resources["txt_OK"], this);
                WriteToLog("Error: " + ex.ToString());
            }

            return parts;
      }
        #endregion

    }
}
