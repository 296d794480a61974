using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ControlPro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows the vehicle-configuration screen with its selectors placed and filled, and marks
        /// the Configure menu and the Create button.
        /// </summary>
        private void ShowCreateConfigure()
        {
            CreateConfigure.IsSelected = true;
            setConfig_Default();
            cb_Make_Load();
            cb_RadioReplacement_Load();
            Button1Press();
            // The theme is read when the window has loaded, and ThemeUpdate marks the same two
            // buttons; before that there is no theme folder to take the images from.
            if (themeColor != null)
            {
                InitailButton1to4Color(themeColor);
                InitialButton11to16Color(themeColor);
                menu_Configbtn.Background = FillBackground(@"Resources\" + themeColor + "\\config-icon-hover.png");
                button11.Background = FillBackground(@"Resources\" + themeColor + "\\button-bg-double-line-hover.png");
            }
        }

        /// <summary>
        /// Heads the mapping screen: the vehicle as sendConfigProgramming stored it in the unit's
        /// user memory (year/make/model[/mark]), and the radio of the radio DIP.
        /// </summary>
        private void ShowMappingHeaders(string radioDip, string userMemory)
        {
            string vehicle = string.IsNullOrEmpty(userMemory) ? (string)Application.Current.Resources["txt_Unavailable"] : userMemory.Replace("/", "  ");
            VehicleLabel.Content = (string)Application.Current.Resources["txt_Vehicle"] + " : " + vehicle;
            RadioLabel.Content = (string)Application.Current.Resources["txt_Radio"] + " : " + getRadioName(radioDip);
        }

        /// <summary>
        /// Heads the mapping screen for a loaded config file, named by the file.
        /// </summary>
        private void ShowMappingHeadersfrmLoad(string radioDip, string fileName)
        {
            VehicleLabel.Content = (string)Application.Current.Resources["txt_Vehicle"] + " : " + fileName;
            RadioLabel.Content = (string)Application.Current.Resources["txt_Radio"] + " : " + getRadioName(radioDip);
        }

        /// <summary>
        /// The "radio" of the radiofunctions reply for the radio DIP, or the unavailable text
        /// without a DIP or a connection.
        /// </summary>
        private string getRadioName(string radioDip)
        {
            if (radioDip == null || !CheckForInternetConnection(globalWebPage + "radiofunctions&radiodipset=" + radioDip))
                return (string)Application.Current.Resources["txt_Unavailable"];
            WebClient webClient = new WebClient();
            string json = webClient.DownloadString(globalWebPage + "radiofunctions&radiodipset=" + radioDip + "&language=" + AppLanguage);
            webClient.Dispose();
            return new JavaScriptSerializer().Deserialize<Dictionary<string, dynamic>>(json)["radio"];
        }

        /// <summary>
        /// Fills the sixteen mapping buttons with the car buttons of the car DIP and their combo
        /// boxes with the radio functions of the radio DIP, as MappingScreenTrigger does.
        /// </summary>
        private void MappingAddAllButtonsAndFunctions(string car, string radio)
        {
            Button[] buttons = { configure5Button2, configure5Button3, configure5Button4, configure5Button5, configure5Button6, configure5Button7, configure5Button8, configure5Button9, configure5Button10, configure5Button11, configure5Button12, configure5Button13, configure5Button14, configure5Button15, configure5Button16, configure5Button17 };
            ArrayList carButtons = new ArrayList();
            if (CheckForInternetConnection(globalWebPage + "carbuttons&cardipset=" + car + "&language=" + AppLanguage))
            {
                WebClient webClient = new WebClient();
                string json = webClient.DownloadString(globalWebPage + "carbuttons&cardipset=" + car + "&language=" + AppLanguage);
                webClient.Dispose();
                carButtons = (ArrayList)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json)["car buttons"];
                ButtonInit(buttons);
                AddSWButtons(carButtons, buttons);
            }
            if (CheckForInternetConnection(globalWebPage + "radiofunctions&radiodipset=" + radio + "&language=" + AppLanguage))
            {
                ComboBox[] comboBoxes = MappingComboBoxes();
                ComboBoxInit(carButtons, comboBoxes);
                WebClient radioClient = new WebClient();
                string json = radioClient.DownloadString(globalWebPage + "radiofunctions&radiodipset=" + radio + "&radio=" + radiomake2 + "&language=" + AppLanguage);
                radioClient.Dispose();
                ArrayList radioFunctions = (ArrayList)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json)["radio functions"];
                // "None" goes ahead of the first function, as in MappingScreenTrigger.
                List<string> functions = new List<string>();
                if (radioFunctions.Count > 0)
                    functions.Add((string)Application.Current.Resources["txt_None"]);
                functions.AddRange(radioFunctions.Cast<string>());
                AddRadioFuntions(carButtons, functions, comboBoxes);
                new ComboBoxBinder().Add(comboBoxes);
            }
        }

        private ComboBox[] MappingComboBoxes()
        {
            return new ComboBox[] { configure5ComboBox1, configure5ComboBox2, configure5ComboBox3, configure5ComboBox4, configure5ComboBox5, configure5ComboBox6, configure5ComboBox7, configure5ComboBox8, configure5ComboBox9, configure5ComboBox10, configure5ComboBox11, configure5ComboBox12, configure5ComboBox13, configure5ComboBox14, configure5ComboBox15, configure5ComboBox16, configure5ComboBox17, configure5ComboBox18, configure5ComboBox19, configure5ComboBox20, configure5ComboBox21, configure5ComboBox22, configure5ComboBox23, configure5ComboBox24, configure5ComboBox25, configure5ComboBox26, configure5ComboBox27, configure5ComboBox28, configure5ComboBox29, configure5ComboBox30, configure5ComboBox31, configure5ComboBox32 };
        }

        /// <summary>
        /// Builds the function and press tables from the 32 boxes for the DIP pair the mapping
        /// screen shows: the web selection or loaded file, else the config stored in the unit.
        /// The unit's own OE list fills the tables first, and the web mapping replaces them when
        /// the service answers.
        /// </summary>
        private void BuildRemapTables(out byte carDIP, out byte radioDIP, out byte[] functionTable, out byte[] pressTable)
        {
            if (webCarDIP != null && webRadioDIP != null)
            {
                carDIP = Convert.ToByte(webCarDIP);
                radioDIP = Convert.ToByte(webRadioDIP);
            }
            else
            {
                SwiCpx.StartBackgroundWorkerThread();
                carDIP = SwiCpx.UMS_getVehicleConfig();
                SwiCpx.StartBackgroundWorkerThread();
                radioDIP = SwiCpx.UMS_getRadioConfig();
            }
            SortedDictionary<int, string> mapping = new SortedDictionary<int, string>();
            SaveComboboxMapping(mapping, MappingComboBoxes());
            functionTable = new byte[16];
            pressTable = new byte[16];
            RemappingToSend(mapping, ref functionTable, ref pressTable);
            RemappingTable(mapping, carDIP.ToString(), radioDIP.ToString(), ref functionTable, ref pressTable);
        }

        /// <summary>
        /// Sends the mapping on screen to the unit.
        /// </summary>
        private void SendToCPButton_Click(object sender, RoutedEventArgs e)
        {
            if (!SwiCpx.isConnected())
                return;
            byte carDIP, radioDIP;
            byte[] functionTable, pressTable;
            BuildRemapTables(out carDIP, out radioDIP, out functionTable, out pressTable);
            SwiCpx.StartBackgroundWorkerThread();
            SwiCpx.AMS_setRemapTable(ref functionTable, ref pressTable);
            WriteToLog("Mapping table is sent.");
        }

        /// <summary>
        /// Saves the mapping on screen as the 36-byte file LoadSavedConfig reads: 0x3C, 0xE9, car
        /// DIP, radio DIP, the function table and the press table.
        /// </summary>
        private void SaveConfigFileButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFiledialog = new SaveFileDialog();
            if (isAutoleads)
                saveFiledialog.Filter = "ControlPro doc(.cp2)|*cp2";
            else
                saveFiledialog.Filter = "ControlPro doc(.cp5)|*cp5|ControlPro doc(.cp2)|*cp2";
            saveFiledialog.DefaultExt = isAutoleads ? "cp2" : "cp5";
            saveFiledialog.InitialDirectory = getConfigDirectory();
            if (saveFiledialog.ShowDialog() == true)
            {
                byte carDIP, radioDIP;
                byte[] functionTable, pressTable;
                BuildRemapTables(out carDIP, out radioDIP, out functionTable, out pressTable);
                using (BinaryWriter writer = new BinaryWriter(File.Create(saveFiledialog.FileName)))
                {
                    writer.Write(new byte[] { 0x3C, 0xE9, carDIP, radioDIP });
                    writer.Write(functionTable);
                    writer.Write(pressTable);
                }
                WriteToLog("Config file is saved: " + saveFiledialog.FileName);
            }
        }

        private void ProgramModeDips_Click(object sender, RoutedEventArgs e)
        {
            deviceProgrammingMode = "DIPS";
            ShowCreateConfigure();
        }

        private void ProgramModeComputer_Click(object sender, RoutedEventArgs e)
        {
            deviceProgrammingMode = "Computer";
            ShowCreateConfigure();
        }

        /// <summary>
        /// Starts learning on its own thread unless it is running; the unit is looked up first.
        /// </summary>
        private void SWLearnButtonStart_Click(object sender, RoutedEventArgs e)
        {
            if (thread != null && thread.IsAlive)
                return;
            usbConn.detectDevice();
            thread = new Thread(LearnModeThread);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The button being learned is skipped: LearnModeThread paints it gray.
        /// </summary>
        private void SWLearnButtonSkip_Click(object sender, RoutedEventArgs e)
        {
            flag = 1;
        }
    }
}
